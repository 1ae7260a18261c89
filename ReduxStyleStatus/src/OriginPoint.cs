/*
 * Places a countdown marker on the route just past the match start distance and, in Match mode
 * only, shows the minutes and seconds left before the start as four digit meshes whose materials
 * Start builds and CountDown shifts each frame.
 */
using UnityEngine;

public class OriginPoint : MonoBehaviour {

    private RouteNet routeNet;
	public Shader countDownShader;

	public MeshRenderer[] meshRenders;
	Material[] materials ;

    public Texture countDownNumbTex;
	public Texture countDownEmissionTex;
    int lastS;

	private bool islight = false;

	private bool isLight {
		set{ 
			islight = value;
			materials [4].SetFloat ("_Emission", isLight ? 1f : 0f);
		}
		get{ 
			return islight;
		}
	}


	void Start () {

        routeNet = BikeManager.manager.routeNet;

		if(GameController.manager.CurMatchType == MatchType.Match)
		{

			// Each mesh gets its own material so its texture offset can show a different digit;
			// the emission toggle on materials[4] needs at least five meshes.
			materials =new Material[meshRenders.Length];
			for (int i = 0; i < meshRenders.Length; i++) {
				Material m = new Material (countDownShader);
				m.SetTexture ("_MainTex", countDownNumbTex);
				m.SetTexture ("_EmissionColor", countDownEmissionTex);
				materials [i] = m;
				meshRenders [i].sharedMaterial = m;
				meshRenders [i].material = m;
			}
			gameObject.SetActive (true);

			CatumRomTracker ct = routeNet.GetInitTracker(0f, GameController.manager.eventManager.selectedInfo.lines[0]);
	        float distance = GameController.manager.eventManager.selectedInfo.matchInfo.startDistance + 10f;
	        // Every query starts from a fresh copy of the initial tracker, at the marker distance
	        // and one unit either side of it.
	        CatumRomTracker ct1 = ct.Copy();
	        transform.position = routeNet.GetPointToDistance (ct1, distance, 0, true);
	        ct1 = ct.Copy ();
	        Vector3 p1 = routeNet.GetPointToDistance (ct1, distance - 1f, 0, true);
	        ct1 = ct.Copy ();
	        Vector3 dir = routeNet.GetPointToDistance (ct1, distance + 1, 0, true) - p1;
	        // The points one unit ahead and behind give the route direction, and the marker is
	        // turned to face the opposite way.
	        transform.localRotation = Quaternion.LookRotation (-dir);
		}
	}

	void Update () {
		if (GameController.manager.CurMatchType == MatchType.Match) {
			CountDown ();
		}
	}

	void CountDown(){
		int ten1;  int ten2; int ten3;
		int bit=0;
		long t=GameController.manager.eventManager.selectedInfo.startTime * 1000-
			NetworkController.manager.GetServerTime(Time.fixedTime);
		if (t <= 0) {
			for (int i = 0; i < materials.Length; i++) {
			
				materials [i].SetTextureOffset ("_MainTex", new Vector2 (0f, 0f));

			}
			return;
		}
		// Milliseconds become whole seconds, so 125000 ms gives 125 s, then min 2 and sec 5, and
		// the four digits 0, 2, 0, 5.
		t=t / 1000;
		int min = (int)t / 60;
		int sec = (int)t - min * 60;
		ten1 = (int)min / 10;
		ten2 = min - 10 * ten1;
		ten3 = sec / 10;
		bit =sec-ten3*10;
		// The emission flips each time the last seconds digit changes, so it blinks once per
		// second.
		if (bit!=lastS) {
			lastS = bit;
			isLight=!isLight;
		}
		materials [0].SetTextureOffset ("_MainTex", new Vector2 (0f, -0.1f*ten1));
		materials [1].SetTextureOffset ("_MainTex", new Vector2 (0f, -0.1f*ten2));
		materials [2].SetTextureOffset ("_MainTex", new Vector2 (0f, -0.1f*ten3));
		materials [3].SetTextureOffset ("_MainTex", new Vector2 (0f, -0.1f*bit));

		materials [0].SetTextureOffset ("_EmissionColor", new Vector2 (0f, -0.1f*ten1));
		materials [1].SetTextureOffset ("_EmissionColor", new Vector2 (0f, -0.1f*ten2));
		materials [2].SetTextureOffset ("_EmissionColor", new Vector2 (0f, -0.1f*ten3));
		materials [3].SetTextureOffset ("_EmissionColor", new Vector2 (0f, -0.1f*bit));
	}
}
