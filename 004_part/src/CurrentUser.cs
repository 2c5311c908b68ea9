/// <summary>
/// Immutable: subject and name are fixed by the constructor.
/// </summary>
internal sealed class CurrentUser
{
    public CurrentUser(string subject, string name)
    {
        Subject = subject;
        Name = name;
    }

    public string Subject { get; }

    public string Name { get; }
}
