/*
 * Holds login credentials, with a nested guard whose disposal wipes the login and password of the
 * object it was given, so a using block limits how long they stay set.
 */
namespace Welralin.CommonUi.BiometricAuthentication
{
    public class LoginDataBase
    {
        public bool DemoUser { get; set; }

        public string Login { get; set; }
        public string Password { get; set; }

        public class LoginPassProtect : System.IDisposable
        {
            protected LoginDataBase _context;

            public LoginPassProtect(LoginDataBase Context)
            {
                _context = Context;
            }

            public void Dispose()
            {
                Dispose(true);
                System.GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only the explicit Dispose path clears the fields; DemoUser is left as is, and a null
            /// context is ignored.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing && _context != null)
                {
                    _context.Login = null;
                    _context.Password = null;
                }
            }
        }
    }
}
