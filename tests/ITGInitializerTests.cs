/*
 * Checks that ITGInitializer builds its integration object lazily from the current database and
 * logged-on user, then caches it and builds a new one after log-off or database closing. Databases
 * and Logins are in-memory fakes. Their Close and LogOff only raise the events that lead the
 * initializer to build a fresh object.
 */
using MXDokFKForte;
using Sage.PL.Database.Interfaces;
using Sage.PL.FK.Api.DAL.ITG;
using Sage.PL.Users.Interfaces.DTO;
using Sage.PL.Users.Interfaces.Services;
using System;
using System.ComponentModel;
using Xunit;

namespace Sage.PL.FK.Api.DAL.Tests
{
    internal class Databases : IDatabaseManager
    {
        public event EventHandler<CancelDatabaseEventArgs> DatabaseClosing;
        /// <summary>
        /// Defaults give server 'srv' and database 'firma'; a test may replace them through the
        /// setter.
        /// </summary>
        public DatabaseInfo CurrentDatabase { get; set; } = new DatabaseInfo { Location = "srv", DatabaseName = "firma" };
        public void Close() => DatabaseClosing?.Invoke(this, new CancelDatabaseEventArgs());
    }

    internal class Logins : ILoginService2
    {
        public event CancelEventHandler UserLoggingOff;
        public User CurrentUser { get; set; }
        public bool IsUserLoggedOn() => CurrentUser != null;
        /// <summary>
        /// The object receives this token as its password, e.g. token-jan.
        /// </summary>
        public string GetUserToken() => "token-" + CurrentUser.Login;
        public void LogOff() => UserLoggingOff?.Invoke(this, new CancelEventArgs());
    }

    public class ITGInitializerTests
    {
        [Fact]
        public void ITG_OpensOnceForTheLoggedOnUser_AndAnewAfterLogOffOrDatabaseClosing()
        {
            var databases = new Databases();
            var logins = new Logins();
            var initializer = new ITGInitializer(databases, logins);
            // No user is logged on, so no object is built.
            Assert.Null(initializer.ITG);

            logins.CurrentUser = new User { Login = "jan", Authentication = AuthenticationMode.PasswordAuthentication };
            var itg = (BtDatabaseClass)initializer.ITG;
            Assert.Same(itg, initializer.ITG);
            // The object is open. It takes server and database from CurrentDatabase, the login as
            // user and the token as password, and uses managed error mode.
            Assert.Equal((1, "srv", "firma", "jan", "token-jan", ErrorModeType.ErrorModeManaged), (itg.IsOpen(), itg.Server, itg.Database, itg.User, itg.Password, itg.ErrorMode));

            logins.LogOff();
            logins.CurrentUser = new User { Login = "ewa", Authentication = AuthenticationMode.WindowsAuthentication };
            var windows = (BtDatabaseClass)initializer.ITG;
            Assert.NotSame(itg, windows);
            // Logging off makes the next read build a new object, and Windows authentication
            // leaves user and password empty.
            Assert.Equal(("", ""), (windows.User, windows.Password));

            databases.Close();
            // Closing the database also forces a new object on the next read.
            Assert.NotSame(windows, initializer.ITG);
        }

        [Fact]
        public void ITG_ThatDoesNotOpen_ThrowsWithTheEngineError()
        {
            var databases = new Databases { CurrentDatabase = new DatabaseInfo { Location = "", DatabaseName = "firma" } };
            var initializer = new ITGInitializer(databases, new Logins { CurrentUser = new User { Login = "jan" } });

            var e = Assert.Throws<Exception>(() => initializer.ITG);
            // An empty server location makes opening fail. The message runs the initializer's
            // sentence straight into the engine's text about the missing server name.
            Assert.StartsWith("Obiekt integracji FK nie został prawidłowo zainicjowany.Brak nazwy serwera", e.Message);
        }
    }
}
