/*
 * One profile setting, addressed by file name, section and key.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class ProfileString
    {
        public string FileName { get; set; }
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
