/*
 * Provides two lazily created process-wide instances: SingletonBase builds itself on first access
 * under a lock taken on every read, while Singleton<T> builds one T per closed generic type using
 * double-checked locking.
 */
namespace utilities
{
    public class SingletonBase
    {
        #region singleton implement
        protected SingletonBase() { }
        private static readonly object _mutex = new object();
        private static SingletonBase _instance = null;
        public static SingletonBase Instance
        {
            get 
			{
				lock (_mutex) 
				{
					if (_instance == null) 
					{
						_instance = new SingletonBase ();
					}
					return _instance;
				}
			}
        }
        #endregion
    }

	public abstract class Singleton<T> where T : class, new()
	{
		#region singleton implement
		private static readonly object _mutex = new object ();
		private static T _instance = null;
		protected Singleton()
		{
		}
		public static T Instance
		{
			get
			{
				// The unlocked check skips the lock once the instance exists; the second check
				// inside the lock stops two racing threads from each creating a T.
				if (_instance == null) 
				{
					lock (_mutex) 
					{
						if (_instance == null) 
						{
							_instance = new T ();
						}
					}
				}
				return _instance;
			}
		}
		#endregion
	}
}
