/*
 * Immutable record of one damage event: who dealt it, who received it, how much, and the world
 * contact point and surface normal.
 */
using UnityEngine;

public readonly struct DamageHit2D
{
    public DamageHit2D(GameObject source, GameObject target, int amount, Vector2 point, Vector2 normal)
    {
        Source = source;
        Target = target;
        Amount = amount;
        Point = point;
        Normal = normal;
    }

    public GameObject Source { get; }
    public GameObject Target { get; }
    public int Amount { get; }
    public Vector2 Point { get; }
    public Vector2 Normal { get; }
}
