/*
 * Connects the fish game either to a hosting lobby through an IGameHelper or to a standalone run,
 * and keeps its music, sound-effect and language settings. Awake picks a server address and port
 * from the inspector selection. OnInitialize, called back by the helper after InitGame, stores the
 * settings, may replace the address, and starts the data manager's connection. StandaloneInitGame
 * instead reads the settings from PlayerPrefs. The loadFromOnes flag set by each init path decides
 * whether later setters forward to the helper or write PlayerPrefs.
 */
using UnityEngine;
using OneSDK.StarterPack;
using DG.Tweening;


namespace MinoDex.Fish{
    public class GameImpl : MonoBehaviour, IGame {
        public serverSelection server;
        public int port;
        public string url = string.Empty;

        private FishDataManager dataManager;
        private IGameHelper gameHelper;
        private bool loadFromOnes;

        public enum serverSelection{PROD, UAT, LOCAL}
        /// <summary>
        /// Awake runs before either init path, so this inspector choice sets url and port first;
        /// OnInitialize later replaces them when environment is 1 or 2.
        /// </summary>
        private void Awake(){
            if(this.server == serverSelection.PROD){
                this.url = "game-server.example";
                this.port = 8800;
            }else if(this.server == serverSelection.UAT){
                this.url = "game-server.example";
                this.port = 8800;
            }else{
                this.url = "172.18.9.24";
                this.port = 8800;
            }
        }
        #region caching properties
        public float musicVolume { get; private set; }
        public float sfxVolume { get; private set; }
        public int languageCode { get; private set; }
        #endregion


        #region IGame functions
        public void OnInitialize(int code, string ticket, float musicVolume, float sfxVolume, int languageCode, int environment)
        {
            this.musicVolume = musicVolume;
            this.sfxVolume = sfxVolume;
            this.languageCode = languageCode;

            // Keeps this component across scene loads so dataManager and the cached settings
            // survive a scene change.
            DontDestroyOnLoad(this);

            //select game environment
            if (environment == 0)
            {
                // PROD

            }
            else if (environment == 1)
            {
                // UAT
                this.url = "game-server.example";
                this.port = 8800;
            }
            else if (environment == 2)
            {
                //LOCAL
                this.url = "game-server.example";
                this.port = 8800;
            }

            Debug.Log("On Init : " + code);

            // dataManager must already be assigned, which InitGame does before it calls
            // gameHelper.Init and that call leads back here.
            dataManager.InitGame(this.url, this.port, ticket);
        }

        public void OnNewTicketArrived(int code, string ticket)
        {
            Debug.Log("New Ticket Arrive : " + ticket);
            // Reconnects with the url and port kept from initialization, passing on the new
            // string.
            dataManager.ReconnectToGame(url, port, ticket);
        }

        public void OnCleanup()
        {
            if (dataManager != null)
            {
                dataManager.CleanUp();
            }

            // Destroys the whole GameObject, not only this component.
            Destroy(gameObject);

            Debug.Log("Game Helper Clean Up");
        }
        #endregion


        public void InitGame(FishDataManager dataManager){

            this.dataManager = dataManager;

            // If no object carries this tag, the method returns early, leaving gameHelper unset
            // and loadFromOnes false.
            var gameHelperObj = GameObject.FindWithTag("GameMetadata");

            if (gameHelperObj == null)
            {
                Debug.LogError("missing gameHelper object in this scene");
                return;
            }

            this.gameHelper = gameHelperObj.GetComponent<IGameHelper>();
            this.loadFromOnes = true;
            // Passes this as the IGame so the helper can call OnInitialize, OnNewTicketArrived and
            // OnCleanup on it.
            this.gameHelper.Init(this.gameHelper.GetGameIdFromLobby(), this);
        }

        public void StandaloneInitGame(FishDataManager dataManager){
            this.dataManager = dataManager;

            // First-run defaults are music 1, sound effects 1 and language 0; each value is saved
            // as soon as it is written.
            if(!PlayerPrefs.HasKey("FishM")){
                PlayerPrefs.SetInt("FishM", 1);
                PlayerPrefs.Save();
            }


            if(!PlayerPrefs.HasKey("FishS")){
                PlayerPrefs.SetInt("FishS", 1);
                PlayerPrefs.Save();
            }

            if(!PlayerPrefs.HasKey("FishL")){
                PlayerPrefs.SetInt("FishL", 0);
                PlayerPrefs.Save();
            }

            // The setters below save volumes as floats; the first-run defaults above are ints.
            this.musicVolume = PlayerPrefs.GetFloat("FishM", PlayerPrefs.GetInt("FishM"));
            this.sfxVolume = PlayerPrefs.GetFloat("FishS", PlayerPrefs.GetInt("FishS"));
            this.languageCode = PlayerPrefs.GetInt("FishL");


            this.loadFromOnes = false;
            DontDestroyOnLoad(this);
        }

        public void OnError(int code, string message)
        {
            Debug.LogError("Game Impl Receive Error : " + message);
        }

        public void Disconnect()
        {
            // Asks the helper for a new game ticket; OnNewTicketArrived receives it and reconnects
            // the data manager.
            this.gameHelper.RequestGameTicket();
        }

        public void BackToOneS()
        {
            this.gameHelper.BackToLobby();
        }

        public void SetMusicValume(float value) {
            
            // In lobby mode the value goes to the helper; standalone mode stores it as a float
            // under FishM, which StandaloneInitGame reads back with GetFloat. Both branches update
            // the cached property.
            if (this.loadFromOnes)
            {
                this.gameHelper.SetMusicVolume(value);
                this.musicVolume = value;
            }
            else
            {
                PlayerPrefs.SetFloat("FishM", value);
                PlayerPrefs.Save();
                this.musicVolume = value;
            }
            
        }

        public void SetSfxValume(float value) {
            
            // Same split as SetMusicValume, using the FishS key.
            if (this.loadFromOnes)
            {
                this.gameHelper.SetSfxVolume(value);
                this.sfxVolume = value;
            }
            else
            {
                PlayerPrefs.SetFloat("FishS", value);
                PlayerPrefs.Save();
                this.sfxVolume = value;
            }
            
        }

        public void SetLanguage(int value)
        {
            // In lobby mode the new language code goes to the helper; standalone mode saves it
            // under FishL and updates the cached languageCode.
            if (this.loadFromOnes)
            {
                this.gameHelper.ChangeLanguage(value);
            }
            else
            {
                PlayerPrefs.SetInt("FishL", value);
                PlayerPrefs.Save();
                this.languageCode = value;
            }
            
        }

        public void RequestNewToken()
        {
            this.gameHelper.RequestGameTicket();
        }

        public void RequestReloadScene()
        {
            this.gameHelper.ReloadScene();
        }

    }
}
