// Stand-in for the Sitana framework's settings persistence (Sitana.Framework.Settings):
// SingletonSettings<T> and Serializator, storing XML files in the app's storage folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Sitana.Framework.IO;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Settings
{
    /// <summary>
    /// One instance of T per type: on first use it is created, its [XSerializable] fields and
    /// properties (and IXSerializable state) are loaded from the storage file
    /// Serializator.PathFromType(T), then Init runs. Serialize() writes that file.
    /// </summary>
    public class SingletonSettings<T> where T : class, new()
    {
        private static T _instance;
        private static volatile bool _ready;
        private static readonly object _lock = new object();

        public static T Instance
        {
            get
            {
                if (_ready)
                    return _instance;

                // The lock is re-entrant: code run by the loading or by Init gets the instance.
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new T();
                        try
                        {
                            SettingsFile.Load(_instance);
                            (_instance as SingletonSettings<T>)?.Init();
                        }
                        finally
                        {
                            _ready = true;
                        }
                    }
                    return _instance;
                }
            }
        }

        protected virtual void Init()
        {
        }

        public void Serialize()
        {
            lock (_lock)
                SettingsFile.Save(this);
        }
    }
}
