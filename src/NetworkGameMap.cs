using UnityEngine;

/// <summary>
/// Draws both racers as markers on a line from MapStart to MapEnd, scaled by progress towards the
/// goal record.
/// </summary>
public class NetworkGameMap : SingletonMono<NetworkGameMap>
{
	
	public GameObject MapUIRoot;
	public Transform MapStart;
	public Transform MapEnd;
	public Transform MyMarker;
	public Transform OtherMarker;
	public float GoalRecod{ get { return GameDesignSettings.Instance.CompetetiveGameInfo.GoalRecord;} }
	

	/// <summary>
	/// Both markers start at MapStart so neither shows a stale position before the first
	/// LateUpdate.
	/// </summary>
	public void Init(){

		OtherMarker.position = MyMarker.position = MapStart.position;
		MapUIRoot.SetActive(true);
	}

	/// <summary>
	/// Runs in LateUpdate so it reads replica values after the replicas have refreshed them in
	/// their own LateUpdate this frame.
	/// </summary>
	void LateUpdate(){

		if(!SingletonMono<MultiplayerManager>.Instance.Started){
			return;
		}
		double currTime = MultiplayerManager.CurrentTime;

		float myProgress = 0;
		if(NetworkPlayerReplica.MyReplica != null){
			// InverseLerp clamps to 0..1, so a record beyond the goal keeps the marker at MapEnd;
			// myProgress stays 0 when there is no local replica.
			myProgress = Mathf.InverseLerp(0, GoalRecod, NetworkPlayerReplica.MyReplica.Record);
			MyMarker.position = Vector3.Lerp(MapStart.position, MapEnd.position, myProgress);
			MyMarker.gameObject.SetActive(true);
		}else{
			MyMarker.gameObject.SetActive(false);
		}
		
		if(NetworkPlayerReplica.OtherReplica != null || PhotonNetwork.offlineMode){
			float otherProgress = 0;

			// Offline there is no remote replica, so the bot's progress is the local fraction
			// times a modifier; with myProgress = 0.5 and a modifier of 1.1 the bot sits at 0.55.
			if(PhotonNetwork.offlineMode){
				otherProgress = SingletonMono<MultiplayerManager>.Instance.BotScoreUpModifier * myProgress;
			}else{
				NetworkPlayerReplica other = NetworkPlayerReplica.OtherReplica;
				// The remote record is extrapolated from its last sync: a record of 1000 sent 0.5
				// s ago at speed 40 is drawn as 1020.
				double diff = currTime - other.UpdateTime;	
				float otherRecord = other.Record + (float) diff * other.Speed;
				otherProgress = Mathf.InverseLerp(0, GoalRecod, otherRecord);
			}

			OtherMarker.position = Vector3.Lerp(MapStart.position, MapEnd.position, otherProgress);
			OtherMarker.gameObject.SetActive(true);
		}else{
			OtherMarker.gameObject.SetActive(false);
		}
	}
}
