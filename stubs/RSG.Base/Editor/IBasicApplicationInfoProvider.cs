// Stand-in for the maker's RSG.Editor library: basic facts about the running application.
namespace RSG.Editor
{
    public interface IBasicApplicationInfoProvider
    {
        /// <summary>
        /// The application's name as shown to users.
        /// </summary>
        string ProductName { get; }
    }
}
