/*
 * Empty MonoBehaviour component with no fields, methods or handlers.
 */
using UnityEngine;
using Prime31;


public class iCloudEventListener : MonoBehaviour
{
}
