/*
 * Abstract base demanding a display name and a Clear operation from every presenter.
 */
namespace HibernatingRhinos.Profiler.Client.Model
{
   public abstract class Presenter
   {
      public abstract string Name { get; }
      public abstract void Clear();
   }
}
