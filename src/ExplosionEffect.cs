/*
 * Declares an empty MonoBehaviour that adds nothing beyond its base class.
 */
using UnityEngine;

public class ExplosionEffect : MonoBehaviour {
}
