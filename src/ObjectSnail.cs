/*
 * Adds nothing of its own, so it behaves as ObjectBase.
 */
using UnityEngine;

public class ObjectSnail : ObjectBase
{
}
