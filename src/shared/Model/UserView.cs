namespace shared
{
    /// <summary>Who is signed in; Logged is null until asked.</summary>
    public class UserView
    {
        public bool? Logged { get; set; }
        public string Name { get; set; }
    }
}
