/*
 * An empty MonoBehaviour that adds nothing beyond being attachable.
 */
using UnityEngine;

public class FruitTagMaterial : MonoBehaviour {
}
