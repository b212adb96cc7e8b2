namespace WritingSystem
{
    /// <summary>
    /// What kind of item ink was written on. Melee comes first, so the default that InkStore.Load
    /// leaves for an unknown kind matches ItemResolver's default.
    /// </summary>
    public enum ItemKind
    {
        Melee,
        Gun,
        Mag,
    }
}
