using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace SetupBootstrapper
{
    /// <summary>
    /// Detects another installer instance through a machine-wide "Global\" named mutex shared
    /// across sessions.
    /// </summary>
    public class SingleClient
    {
        private Mutex mutex;
        public bool existingClient;

        public SingleClient(String name)
        {
            existingClient = false;

            try {
                // Try to open existing mutex.
			    mutex = Mutex.OpenExisting("Global\\"+name, MutexRights.FullControl);				
		    }
		    catch { }
		
		    if (mutex == null)
		    {
                // First instance
			    SecurityIdentifier identity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
			    MutexSecurity security = new MutexSecurity();
			    MutexAccessRule rule = new MutexAccessRule(identity, MutexRights.FullControl, AccessControlType.Allow);
			    security.AddAccessRule(rule);

			    // Need a place to store a return value in Mutex() constructor call
			    // https://msdn.microsoft.com/en-us/library/System.Threading.Mutex.%23ctor.htm
			    bool createdNew;
			    mutex = new Mutex (false, "Global\\"+name, out createdNew, security);
				
			    // Not logged in to desktop yet
			    // Wait in case we're a second user being fast-user-switched to
			    mutex.WaitOne ();

			    existingClient = false;
		    }
		    else
			    existingClient = true;
		
        }

        public void releaseMutex()
        {
            try
            {
                // Setting mutex to null makes a second call do nothing. Only the first instance
                // owns the mutex; one that opened the existing mutex just closes its handle.
                if (mutex != null)
                {
                    if (!existingClient)
                        mutex.ReleaseMutex();
                    mutex.Close();
                    mutex = null;
                    existingClient = false;
                }
            }
            catch (Exception e)
            {

            }
        }
    }
}
