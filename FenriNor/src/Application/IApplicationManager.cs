/*
 * Keeps the map from state names to their definitions, so that a state can be registered once and
 * run later by name.
 */
namespace FenriNor.Application
{
    public interface IApplicationManager
    {
        bool IsRegisteredState(string name);

        void RegisterState(string name, string definition);
    }
}
