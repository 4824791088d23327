/*
 * Exposes Application.Quit through one static Quit method for exiting the app.
 */
using UnityEngine;

public class ApplicationQuitWrapper {
	public static void Quit() {
		Application.Quit();
	}
}
