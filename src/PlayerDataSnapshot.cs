using System.Collections.Generic;
using System.Text;
using LitJson;
using PelteVex;

/// <summary>
/// The kept data as key/value strings, as it travels to and from the cloud save (JSON bytes).
/// </summary>
public class PlayerDataSnapshot {

	Dictionary<string, string> data = new Dictionary<string, string> ();

	public static PlayerDataSnapshot GetPlayerSnapshotFromPlayerpref(){
		var snapshot = new PlayerDataSnapshot ();
		foreach (var key in GameDataManager.keptKeys) {
			var value = GameDataBridge.GetString (key, null);
			if (value != null) {
				snapshot.data [key] = value;
			}
		}
		return snapshot;
	}

	public static PlayerDataSnapshot GetPlayerSnapshotFromByteArray(byte[] bytes){
		return new PlayerDataSnapshot { data = JsonMapper.ToObject<Dictionary<string, string>> (Encoding.UTF8.GetString (bytes)) };
	}

	public byte[] ToByteArray(){
		return Encoding.UTF8.GetBytes (JsonMapper.ToJson (data));
	}

	/// <summary>
	/// Null for a key the snapshot does not hold.
	/// </summary>
	public string GetData(string key){
		string value;
		data.TryGetValue (key, out value);
		return value;
	}

	/// <summary>
	/// Writes each key/value pair of the snapshot back to the stored data.
	/// </summary>
	public static void SetPlayerprefToSnapShot(PlayerDataSnapshot snapshot){
		foreach (var pair in snapshot.data) {
			GameDataBridge.SetString (pair.Key, pair.Value);
		}
	}
}
