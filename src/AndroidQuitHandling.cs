using UnityEngine;

public class AndroidQuitHandling : MonoBehaviour {
	/// <summary>
	/// Lets the Android back button leave the app.
	/// </summary>
	void Start() {
		// Let the Android back button leave the app
		Input.backButtonLeavesApp = true;
	}

	void Update() {
		// On Android the back button arrives as Escape.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			ApplicationQuitWrapper.Quit();
		}
	}
}
