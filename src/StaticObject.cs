namespace World
{
    /// <summary>
    /// class for placing static geometry into the game
    /// </summary>
    public class StaticObject : Entity
    {
        /// <summary>
        /// Adds no members, so all behaviour comes from Entity.
        /// </summary>
        public StaticObject()
        {
        }
    }
}
