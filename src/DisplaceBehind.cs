/*
 * Each frame places this object at BasePosition, moved along the camera's view direction by
 * Displace.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class DisplaceBehind : MonoBehaviour {
	
	public float Displace;
	public Transform BasePosition;
	
	private Transform _trans;
	private Transform _cameraTransform;
	
	void Start () {
		_trans = transform;
		_cameraTransform = ActionScreenCamera.S.transform;
	}
	
	void Update () {
		// A positive Displace moves the object away from the camera, behind the base point.
		_trans.position = BasePosition.position + _cameraTransform.forward * Displace;
	}
}
