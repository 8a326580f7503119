/*
 * Pans the level-map camera. Arrow keys move the main camera's transform 0.5 units per frame
 * directly, while a one-finger drag moves it through the CharacterController on that camera. After
 * release, the last drag delta keeps moving it and shrinks each frame, so the map coasts to a
 * stop. Holding Escape on Android loads the menu scene once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelMapMove : MonoBehaviour {

	public Font font;
	CharacterController controller;
	Vector3 DragStartPos;
	Vector3 LastMove;
	float MoveSpeed = 6.0f;
	float AfterDragMoveSpeed = 8.0f;
	float AfterDragMoveSteps = 10.0f;
	bool isLevelLoading;

	// Use this for initialization
	void Awake () {
		// The controller sits on the main camera; touch panning goes through Move, which stops at
		// colliders, while the arrow keys set the position directly.
		controller = Camera.main.GetComponent<CharacterController>();
	}
	
	// Update is called once per frame
	void Update () {

		if (Input.GetKey(KeyCode.RightArrow)){
			Camera.main.transform.position = new Vector3(Camera.main.transform.position.x + 0.5f,
             	                        Camera.main.transform.position.y,
             	                        Camera.main.transform.position.z);

		}
		if (Input.GetKey(KeyCode.LeftArrow)){
			Camera.main.transform.position = new Vector3(Camera.main.transform.position.x - 0.5f,
             	                        Camera.main.transform.position.y,
             	                        Camera.main.transform.position.z);

		}
		if (Input.GetKey(KeyCode.UpArrow)){
			Camera.main.transform.position = new Vector3(Camera.main.transform.position.x,
             	                        Camera.main.transform.position.y,
             	                        Camera.main.transform.position.z + 0.5f);

		}
		if (Input.GetKey(KeyCode.DownArrow)){
			Camera.main.transform.position = new Vector3(Camera.main.transform.position.x,
             	                        Camera.main.transform.position.y,
             	                        Camera.main.transform.position.z - 0.5f);

		}

		if (Input.touchCount == 1) {
			
			if ( Input.GetTouch(0).phase == TouchPhase.Moved ){
				Touch touch = Input.GetTouch(0);
				// The pan is scaled by the camera's height, so a higher camera pans further. A 10
				// px drag at 60 fps with y = 20 moves 10 × 6 × (1/60) × 0.01 × 20 = 0.2 units,
				// opposite to the finger so the map follows it.
				float deltaX = -touch.deltaPosition.x * MoveSpeed * Time.deltaTime * 0.01f * Mathf.Abs(Camera.main.transform.position.y);
				float deltaZ = -touch.deltaPosition.y * MoveSpeed * Time.deltaTime * 0.01f * Mathf.Abs(Camera.main.transform.position.y);
				// Stores the raw pixel delta, which drives the coasting once the finger lifts.
				LastMove =  new Vector3(touch.deltaPosition.x, 0, touch.deltaPosition.y);
				controller.Move(new Vector3(deltaX, 0, deltaZ));
			}
				
		} 

		if (Input.touchCount == 0 && (LastMove.x != 0 || LastMove.z != 0)) {

			float deltaX = -(LastMove.x / AfterDragMoveSteps) * MoveSpeed * Time.deltaTime * 0.01f * Mathf.Abs(Camera.main.transform.position.y);
			float deltaZ = -(LastMove.z / AfterDragMoveSteps) * MoveSpeed * Time.deltaTime * 0.01f * Mathf.Abs(Camera.main.transform.position.y);
			// Each coasting frame moves by LastMove / 10 × 8, which is 0.8 of a drag step of the
			// same size, and LastMove then keeps 90% of itself. An x of 20 goes 20, 18, 16.2 and
			// so on, and is zeroed below 1 after about 29 frames.
			LastMove -= LastMove / AfterDragMoveSteps;

			if (Mathf.Abs(LastMove.x) < 1)
				LastMove.x = 0;
			if (Mathf.Abs(LastMove.z) < 1)
				LastMove.z = 0;
			
			controller.Move(new Vector3(deltaX * AfterDragMoveSpeed, 0, deltaZ * AfterDragMoveSpeed));
		}
		
		// GetKey fires on every frame the key is held; the isLevelLoading check in ExitToMenu
		// makes only the first coroutine load the menu.
		if (Application.platform == RuntimePlatform.Android && Input.GetKey(KeyCode.Escape)) {
			StartCoroutine(ExitToMenu());
		}

	}

	IEnumerator ExitToMenu() {

		if (isLevelLoading) yield break;
		isLevelLoading = true;

		yield return new WaitForSeconds(0.5f);
		Application.LoadLevel("LevelMenu");
		
	}

}
