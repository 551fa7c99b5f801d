/*
 * Reads currently valid VAT rates from FK.XT and turns them into id and display-name pairs.
 */
using System.Linq;
using Sage.PL.FK.Api.Interfaces.Repositories;
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class VatRateRepository : IVatRateRepository
    {
        public List<KeyValueDTO> GetAllVatRates()
        {
            using ( var context = new FkApiDbContext())
            {
                // Keeps rows of typ 50 whose data_od and data_do range covers today, where null
                // means open-ended, and whose flag is 0 or 2; the highest rate comes first.
                List<int> rates = context.Database.SqlQuery<int>("SELECT convert(int,wartosc) FROM [FK].[XT] where typ = 50 and ((data_od <= GETDATE() or data_od is null) and (data_do >= GETDATE() or data_do is null)) and (flag = 0 or flag = 2)ORDER BY convert(int,wartosc) DESC").ToList();

                var toReturn = new List<KeyValueDTO>();
                foreach (int rate in rates)
                {
                    // Non-negative rates keep their value as id and show it as a percentage; for
                    // example, 23 becomes "23%".
                    if (rate >= 0)
                    {
                        toReturn.Add(new KeyValueDTO() { Id = rate, Name = $"{rate}%" });
                    }
                    else if (rate == -1)
                    {
                        // Codes -1, -2 and -3 get the labels ZW, NP and BP; any other negative
                        // value is left out of the result.
                        toReturn.Add(new KeyValueDTO() { Id = -1, Name = "ZW" });
                    }
                    else if (rate == -2)
                    {
                        toReturn.Add(new KeyValueDTO() { Id = -2, Name = "NP" });
                    }else if (rate == -3)
                    {
                        toReturn.Add(new KeyValueDTO() { Id = -3, Name = "BP" });
                    }
                }
                return toReturn;
            }
        }
    }
}
