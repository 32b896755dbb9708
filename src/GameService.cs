/*
 * Activates Play Games at startup and signs in only while the stored GAMESERVICE flag is set; a
 * failed sign-in clears that flag and blocks later attempts.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;

using UnityEngine;

public class GameService : MonoBehaviour {
    static System.Action<bool> onAuthenticated;

    void Start() {
        PlayGamesPlatform.Activate();
        if (GameDataManager.GAMESERVICE) Social.localUser.Authenticate((bool success) => {
            GameDataManager.GAMESERVICE = success;
            if(success){
				((PlayGamesPlatform)Social.Active).SetGravityForPopups(Gravity.BOTTOM);
            }
        });
        DontDestroyOnLoad(gameObject);
    }
}
