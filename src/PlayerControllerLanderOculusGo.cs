/*
 * Lander controller variant whose per-frame Update override does nothing.
 */
using UnityEngine;

public class PlayerControllerLanderOculusGo : PlayerControllerLander {

    public override void Update() {
    }
    

}
