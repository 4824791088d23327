/*
 * Raycasts along this object's forward axis each frame to find an InteractiveCore, shows a cursor
 * above it, and raises that object's point-start, point-end and trigger events with the controller
 * input. Awake and Start leave both the component and its GameObject inactive, so the pointer
 * stays off until something enables it and runs DoHandlePointer. The coroutine keeps the last hit
 * object between frames to detect target changes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class PlayerControllerPointer : MonoBehaviour {

    private LineRenderer _lineRenderer;
    private RaycastHit _hit;
    private LayerMask _hitMasks;
    private string[] _hitMasksString = { "Interactive" };
    private float _raycastMaxDistance = 100f;
    private PlayerControllerInput _playerControllerInput;
    private GameObject _cursor;

    private void Awake() {
        _lineRenderer = GetComponent<LineRenderer>();
        _lineRenderer.enabled = false;

        this.enabled = false;
    }

    private void Start() {
        this.gameObject.SetActive(false);
    }

    private IEnumerator DoHandlePointer() {
        InteractiveCore previousHitObject = null;

        // Loops forever, one pass per frame; previousHitObject lets start and end events fire once
        // per change of target rather than every frame.
        while(true) {
            InteractiveCore currentHitObject = GrabClosestPointedObject();

            if(currentHitObject != null) {

                _cursor.SetActive(true);

                // On a switch of target, the old target gets EventPointEnd before the new one gets
                // EventPointStart.
                if(previousHitObject != currentHitObject) {

                    if(previousHitObject != null && previousHitObject.EventPointEnd != null) {
                        previousHitObject.EventPointEnd(_playerControllerInput);
                    }

                    // DOKill(true) completes any running punch first, so repeated punches start
                    // from the resting scale instead of stacking.
                    _cursor.transform.DOKill(true);
                    _cursor.transform.DOPunchScale(Vector3.one * 0.03f, 0.3f);
                    // Lifts the cursor above the target's position by the full height of its
                    // collider bounds.
                    _cursor.transform.position = currentHitObject.transform.position + (Vector3.up * currentHitObject.GetComponent<Collider>().bounds.size.y);

                    if(currentHitObject.EventPointStart != null) {
                        currentHitObject.EventPointStart(_playerControllerInput);
                    }

                    previousHitObject = currentHitObject;
                }

                // The trigger is checked every frame while pointing, whether or not the target
                // just changed.
                if(_playerControllerInput.DeviceGetHairTriggerDown()) {
                    if(currentHitObject.EventPointTriggerStart != null) {
                        currentHitObject.EventPointTriggerStart(_playerControllerInput);
                    }
                }
            } else {
                _cursor.transform.DOKill(true);
                _cursor.SetActive(false);

                if(previousHitObject != null && previousHitObject.EventPointEnd != null) {
                    previousHitObject.EventPointEnd(_playerControllerInput);
                    previousHitObject = null;
                }
            }

            yield return null;

        }

    }

    /// <summary>
    /// Grabs the closest pointed interactive object.
    /// </summary>
    /// <returns>The closest pointed object.</returns>
    private InteractiveCore GrabClosestPointedObject() {
        // Physics.Raycast reports the first collider along the ray within 100 units on the
        // _hitMasks layers; only an InteractiveCore on that collider's own GameObject counts,
        // otherwise the method returns null.
        if(Physics.Raycast(transform.position, transform.forward, out _hit, this._raycastMaxDistance, this._hitMasks)) {
            GameObject hitObject = _hit.collider.gameObject;

            InteractiveCore interactiveCore = hitObject.GetComponent<InteractiveCore>();
            if(interactiveCore != null) {
                return interactiveCore;
            }
        }

        return null;
    }
}
