namespace Profiler
{
    /// <summary>
    /// Gives the budget of a group of functions (a category), in milliseconds per frame; 0 for a
    /// group without one. Scaled applies the scope's own budget scale on top.
    /// </summary>
    public interface BudgetProvider
    {
        double GetBudget(object target, bool scaled);
    }
}
