/*
 * Lazily creates one shared instance on first read of Instance; the class holds no other state or
 * members.
 */
using UnityEngine;

namespace ObvoFen
{
    public class LobbyLocalizationManager{
        protected static LobbyLocalizationManager mInstance = null;

        public static LobbyLocalizationManager Instance
        {
            get
            {
                if(mInstance == null){
                    mInstance = new LobbyLocalizationManager();
                }
                return mInstance;
            }
        }
    }
}
