/*
 * Empty MonoBehaviour; the class declares no fields or methods.
 */
using UnityEngine;

public class ObsoleteQuestWindow : MonoBehaviour
{

}
