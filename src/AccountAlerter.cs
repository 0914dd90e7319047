/*
 * Declares a Unity component with no members, so attaching it adds no behaviour of its own.
 */
using UnityEngine;

public class AccountAlerter : MonoBehaviour
{

}
