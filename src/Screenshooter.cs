/*
 * Empty MonoBehaviour component that declares no fields or methods.
 */
using UnityEngine;
using Facebook.Unity;

public class Screenshooter : MonoBehaviour {
}
