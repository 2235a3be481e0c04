using UnityEngine;

public class NetworkPlayerReplica : Photon.MonoBehaviour
{
	
	public static NetworkPlayerReplica MyReplica;
	public static NetworkPlayerReplica OtherReplica;
	
	public float Speed;
	public float Record;
	public float UpdateTime;
	
	public static bool ReplicasReady{ get { return MyReplica != null && OtherReplica != null;}}
	
	void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
	{
		stream.Serialize (ref Speed);
		stream.Serialize (ref Record);
		stream.Serialize (ref UpdateTime);
	}
	
	void Start(){
		if(PhotonNetwork.offlineMode){
			MyReplica = this;
			SingletonMono<MultiplayerManager>.Instance.TriggerStart();
		}
	}
	
	void OnPhotonInstantiate (PhotonMessageInfo info)
	{
		if (photonView.isMine) {
			MyReplica = this;
		} else {
			OtherReplica = this;
		}
		
		if (PhotonNetwork.offlineMode || (ReplicasReady && !PhotonNetwork.isMasterClient)) {
			SingletonMono<MultiplayerManager>.Instance.TriggerStart ();
		}

	}

	void LateUpdate(){
		if(photonView.isMine){
			Speed = Player.Instance.RecordSpeed;
			Record = Player.Instance.DistanceCoveredRated;
			// Stored as float to match the field written to the stream, so very long session times
			// lose precision.
			UpdateTime = (float)MultiplayerManager.CurrentTime;
		}
	}
}
