/*
 * Lazily created process-wide registry mapping event names to UnityEvent instances. Registering a
 * listener creates the entry for a new name. Dispatching indexes the dictionary directly, so
 * callers check IsValidEvent first or be sure the name exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ObvoFen
{
    public class LobbyEventManager{
        protected static LobbyEventManager mInstance = null;
        protected Dictionary<string, UnityEvent> mEventDictionary = new Dictionary<string, UnityEvent>();

        public static LobbyEventManager Instance{
            get{
                if(mInstance == null){
                    mInstance = new LobbyEventManager();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Multiple listeners can share a name; each is added to the same UnityEvent.
        /// </summary>
        public void RegisterUnityEvent(string eventName, UnityAction eventAction){
            if(!IsValidEvent(eventName)){
                mEventDictionary.Add(eventName,new UnityEvent());
            }

            mEventDictionary[eventName].AddListener(eventAction);
        }

        public void RemoveUnityEvent(string eventName,UnityAction eventAction){
            if(!IsValidEvent(eventName)){
                return;
            }

            // Removes one listener; the entry stays even when it becomes empty, so IsValidEvent
            // still reports true.
            mEventDictionary[eventName].RemoveListener(eventAction);
        }

        public void RemoveAllUnityEvent(string eventName){
            if(!IsValidEvent(eventName)){
                Debug.LogError("{BaseEventListener} Event " + eventName + " not exist.\n");
                return;
            }

            // Drops the name and all its listeners; a later dispatch of it would throw.
            mEventDictionary.Remove(eventName);
        }

        public void ClearAllEvent()
        {
            // Replaces the dictionary, so earlier references to the old one see no change.
            mEventDictionary = new Dictionary<string, UnityEvent>();
        }

        public void DispatchEvent(string eventName){
            // Throws KeyNotFoundException for a name that was never registered or was removed.
            mEventDictionary[eventName].Invoke();
        }

        public bool IsValidEvent(string eventName){
            if(mEventDictionary.ContainsKey(eventName)){
                return true;
            }
            return false;
        }
    }
}
