/*
 * Lazily opens and holds one FK integration COM database object for the current user and the
 * currently selected database. The ITG getter calls Initialize when nothing is held. Initialize
 * first releases any held object, returns without opening when no user is logged on, and otherwise
 * opens with either Windows credentials or a login and token. Closing the database or logging off
 * releases the object, so the next ITG read opens a fresh one against whichever database and user
 * are current then.
 */
using MXDokFKForte;
using Sage.PL.Database.Interfaces;
using Sage.PL.Users.Interfaces.DTO;
using Sage.PL.Users.Interfaces.Services;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Sage.PL.FK.Api.DAL.ITG
{
    public class ITGInitializer
    {
        /// <summary>
        /// Nothing is opened here; the connection is created on the first read of ITG.
        /// </summary>
        public ITGInitializer(IDatabaseManager databaseManager, ILoginService2 loginService)
        {
            this.databaseManager = databaseManager;
            this.loginService = loginService;

            databaseManager.DatabaseClosing += DatabaseManager_DatabaseClosing;
            loginService.UserLoggingOff += LoginService_UserLoggingOff;
        }

        private void LoginService_UserLoggingOff(object sender, CancelEventArgs e)
        {
            this.Deinitialize();
        }

        private void DatabaseManager_DatabaseClosing(object sender, CancelDatabaseEventArgs e)
        {
            this.Deinitialize();
        }

        public BtDatabase ITG
        {
            // Returns null when no user is logged on, because Initialize then leaves itg unset;
            // the next read tries again. An exception from a failed open reaches whoever reads
            // this property.
            get
            {
                // uwaga na tej zaleznosci lazy - mozliwie trudno debugowac

                if (itg == null)
                {
                    Initialize();
                }

                return itg;
            }
        }

        #region Internals

        protected void Initialize()
        {
            // Releasing first means a repeated call never leaves an earlier COM object held.
            this.Deinitialize();

            // serwis logowania nie doszedł jeszcze do skutku

            if (!loginService.IsUserLoggedOn())
            {
                return;
            }

            BtDatabase database = null;

            try
            {
                database = new BtDatabaseClass();

                database.ErrorMode = ErrorModeType.ErrorModeManaged;

                // identyfikacja użytkownika

                string strOpenParam = string.Format("DRIVER=SQL Server;SERVER={0};DATABASE={1};", databaseManager.CurrentDatabase.Location, databaseManager.CurrentDatabase.DatabaseName);

                User currentUser = loginService.CurrentUser;

                if (currentUser.Authentication == AuthenticationMode.WindowsAuthentication)
                {
                    // uwaga: W przypadku autentykacji przez Windows User nie jest używany, ID użytkownika jest automatycznie pobierane przez sterownik ODBC

                    database.Open(strOpenParam, string.Empty, string.Empty);
                }
                else
                {

                    // For a SQL login, the user's login name is passed together with a token from
                    // the login service in place of a password.
                    string userToken = loginService.GetUserToken();
                    database.Open(strOpenParam, currentUser.Login, userToken);
                }

                // An IsOpen result of zero or below counts as failure. Any ErrorDesc is appended
                // directly after the fixed message, and the exception then passes through the
                // catch below.
                if (database.IsOpen() <= 0)
                {
                    string msg = "Obiekt integracji FK nie został prawidłowo zainicjowany.";
                    if (!string.IsNullOrEmpty(database.ErrorDesc))
                    {
                        msg += database.ErrorDesc;
                    }
                    throw new Exception(msg);
                }

                // ok, przepisanie

                itg = database;
            }
            catch (Exception)
            {
                // The half-opened COM object is released before rethrowing, so it is not left
                // alive. itg is still null from the Deinitialize call at the start, so a later
                // read retries.
                if (database != null && Marshal.IsComObject(database))
                {
                    Marshal.ReleaseComObject(database);
                }

                throw;
            }

        }

        protected void Deinitialize()
        {
            // bezwzględne wywołanie Close kończy się wyrzuceniem wyjątku przez FKForte (prawdopodobnie wcześniej już zostało zwolnione, np. przez FK)

            if (itg != null)
            {
                // Checked because ReleaseComObject throws ArgumentException for an object that is
                // not a COM object.
                if (Marshal.IsComObject(itg))
                {
                    Marshal.ReleaseComObject(itg);
                }
                // Setting itg to null makes the next ITG read reopen the connection.
                itg = null;
            }

        }


        /// <summary>
        /// Holds the open integration object, or null when none is open. It is protected, so
        /// subclasses see the same instance.
        /// </summary>
        protected BtDatabase itg;
        private readonly IDatabaseManager databaseManager;
        private readonly ILoginService2 loginService;

        #endregion
    }
}
