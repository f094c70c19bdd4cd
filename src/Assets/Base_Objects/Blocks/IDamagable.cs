/// <summary>
/// Something that takes damage from a tool, answering with a bool.
/// </summary>
public interface IDamagable {
    bool TakeDamage(BaseTool damageCauser);
}
