/*
 * Shows up to three floating combat numbers above an owner object. Start creates a fixed pool of
 * GUIText objects and one material per colour. addMessage puts the newest message first, at the
 * owner's current position, and pushes older messages up. Update projects each message to the
 * screen, colours it by damage kind and raises it over time. It drops the oldest once it has risen
 * 40 pixels. init must set the owner before addMessage is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollCombatText : MonoBehaviour
{
	private GameObject rootObject;
	
	private class MessageSCT
	{						
		private float startTime;
		private float dy;
		private Vector3 pos;
		
		public MessageSCT(AttackResult result, Vector3 pos) {
			AttackResult = result;
			startTime = SpaceTime.time;
			dy = 0;
			this.pos = pos;
		}

		public AttackResult AttackResult { get; private set; }

		public float StartTime { get { return startTime; }}
		public float Dy {
			get { return dy; }
			set { dy = value; }
		}
		
		public Vector3 Pos { get { return pos; }}
	}

	static int MAX_MESSAGES          = 3; 
	static float INTERVAL_MESSAGE    = 18;
	static float TIME_NEXT_MESSAGE   = 1;

	private LinkedList<MessageSCT> messages = new LinkedList<MessageSCT>();
	private static GameObject guiTextPrefab;
	/// <summary>
	/// Pool index i matches the message's place in the list, with the newest at 0.
	/// </summary>
	private List<GUIText> listGUITexts = new List<GUIText>(MAX_MESSAGES);

	private GameObject owner;

	Material matRed;
	Material matWhite;
	Material matYellow;
	Material matGreen;
	Material matBlue;

	void Start() {
		guiTextPrefab = Resources.Load("Prefabs/Text10") as GameObject;
		rootObject = GameObject.Find("Root");
		
		for (int i=0;i<MAX_MESSAGES;i++)  {
			GUIText gText = ((GameObject)Object.Instantiate(guiTextPrefab)).GetComponent<GUIText>();

			gText.transform.parent = rootObject.transform;			
			gText.enabled = false;
			listGUITexts.Add(gText);
		}

		// Each colour gets its own copy of the first text's material, so changing one colour
		// leaves the others alone.
		matRed = new Material(listGUITexts[0].material);
		matRed.color = Color.red;

		matWhite = new Material(listGUITexts[0].material);
		matWhite.color = Color.white;

		matYellow = new Material(listGUITexts[0].material);
		matYellow.color = Color.yellow;

		matGreen = new Material(listGUITexts[0].material);
		matGreen.color = Color.green;

		matBlue = new Material(listGUITexts[0].material);
		matBlue.color = Color.blue;
	}

	void Update() {
		int i = 0;
		foreach (MessageSCT msg in messages) {
			Vector3 after = Camera.main.WorldToScreenPoint(msg.Pos);
			// Starts 85 pixels above the projected point.
			after = new Vector3(after.x, after.y + 85, 0);
			
			// before start, need leave a little room for healthbar		
			listGUITexts[i].enabled = true;

			// start moving
			switch (msg.AttackResult.DamageKind)
			{
			case AttackResult.DamageKinds.Normal:
				listGUITexts[i].material = matWhite;
				break;
			case AttackResult.DamageKinds.Critical: 
				listGUITexts[i].material = matRed;
				break;
			case AttackResult.DamageKinds.Dodge:
				listGUITexts[i].material = matYellow;
				break;
			case AttackResult.DamageKinds.ShieldAbsorb:
				listGUITexts[i].material = matYellow;
				break;
			case AttackResult.DamageKinds.Heal: 
				listGUITexts[i].material = matGreen;
				break;
			case AttackResult.DamageKinds.RestoreEnergy:
				listGUITexts[i].material = matBlue;
				break;
			}							
			
			// Heal and RestoreEnergy show a plus sign, and every other kind shows a minus. The "0"
			// format rounds to a whole number, so 12.6 shows as "-13".
			listGUITexts[i].text = (msg.AttackResult.DamageKind == AttackResult.DamageKinds.Heal || msg.AttackResult.DamageKind == AttackResult.DamageKinds.RestoreEnergy? "+" : "-")+ msg.AttackResult.Damage.ToString("0");				
			// GUIText uses viewport coordinates, so pixel values are divided by the camera's pixel
			// size.
			listGUITexts[i].transform.position = new Vector3(after.x / Camera.main.pixelWidth, (after.y + msg.Dy) / Camera.main.pixelHeight, 0);
			
			// Rises 2 * 18 = 36 pixels per second, so a message starting at 0 passes 40 after
			// about 1.1 seconds.
			msg.Dy = msg.Dy + INTERVAL_MESSAGE * SpaceTime.deltaTime * 2;
			
			i++;
		}
		
		// Only the oldest message is removed, at most one per frame, and its pool slot Count - 1
		// is disabled.
		if (messages.Count > 0 && messages.Last.Value.Dy > 40) {				
			listGUITexts[messages.Count - 1].enabled = false;
			messages.RemoveLast();
		}
	}
		
	public void init(GameObject owner) {
		this.owner = owner;
	}

	public void addMessage(AttackResult result) {
		// Existing messages are lifted so the i-th from the newest sits at least i * 18 pixels up.
		// For example, Dy 5 becomes 18, which leaves room for the new message at 0.
		if (messages.Count > 0 && messages.First.Value.StartTime < (SpaceTime.time + TIME_NEXT_MESSAGE)) {
			int i = 1;
			foreach (MessageSCT msg in messages) {
				if (msg.Dy < i * INTERVAL_MESSAGE)  
					msg.Dy = i * INTERVAL_MESSAGE;
				i++;
			}
		}
		// The position is captured once, so the text does not follow the owner afterwards.
		messages.AddFirst(new MessageSCT(result, owner.transform.position));
		if (messages.Count > MAX_MESSAGES)
			messages.RemoveLast();
	}
		
	void OnDisable() {
		foreach (GUIText text in listGUITexts) {
			if (text != null)
				text.enabled = false;
		}
	}

	/// <summary>
	/// The GUIText objects are destroyed together with this component, so the pool can't outlive
	/// it.
	/// </summary>
	void OnDestroy() {
		foreach (GUIText text in listGUITexts) {
			Destroy(text);
		}
		listGUITexts.Clear();
	}
	
}
