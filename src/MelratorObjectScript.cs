/*
 * Component whose Start and Update are empty, so attaching it adds no behavior.
 */
using UnityEngine;

public class MelratorObjectScript : MonoBehaviour {
	private void Start() {
	}

	private void Update() {
	}
}
