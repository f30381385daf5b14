/*
 * Steps to the next or previous item in a navigable view.
 */
namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public interface INavigateItems
    {
        void NextItem();
        void PreviousItem();
    }
}
