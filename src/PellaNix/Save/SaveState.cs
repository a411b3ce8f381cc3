/*
 * Base class for state objects that save themselves through ES3 under a serialized per-instance
 * key. Subclasses call the protected Save and Load methods. IOExceptions are swallowed, and the
 * loads then return null.
 */
using System;
using System.IO;
using UnityEngine;

namespace PellaNix.Save
{
    [Serializable]
    public class SaveState
    {
        [SerializeField] private string key;
        
        protected void Save(SaveState data)
        {
            try
            {
                ES3.Save(key, data);
            }
            catch (IOException)
            {
            }
        }

        protected SaveState Load()
        {
            try
            {
                if (ES3.KeyExists(key))
                {
                    // The as cast yields null when the stored value is not a SaveState.
                    return ES3.Load(key) as SaveState;
                }

                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        protected SaveState Load(SaveState defaultState)
        {
            try
            {
                // ES3 returns defaultState when the key is missing.
                return ES3.Load(key, defaultState);
            }
            catch (IOException)
            {
                return null;
            }
        }

        public void Clear()
        {
            ES3.DeleteKey(key);
        }
    }
}
