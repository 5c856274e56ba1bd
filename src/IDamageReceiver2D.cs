/// <summary>
/// Anything that takes damage from a hazard; SawHazard2D looks it up on the body it hits.
/// </summary>
public interface IDamageReceiver2D
{
    void ReceiveDamage(DamageHit2D hit);
}
