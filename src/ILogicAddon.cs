/// <summary>
/// Hook for addons that take a LogicItem with its split tokens and attach behaviour to it.
/// </summary>
public interface ILogicAddon
{
    void init();

    void parse(LogicItem source, string[] vars);
}
