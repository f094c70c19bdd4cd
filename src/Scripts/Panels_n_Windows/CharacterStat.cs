/// <summary>
/// Names the character stats; fire, cold and poison each have a resist and an attack.
/// </summary>
public enum CharacterStat {
    Health,
    Manna,
    Speed,
    Crit,
    Armor,
    Damage,
    FireResist,
    FireAttack,
    ColdResist,
    ColdAttack,
    PoisonResist,
    PoisonAttack
}
