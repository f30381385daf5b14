/*
 * Empty abstract base that adds no members to PropertyChangedBase.
 */
namespace HibernatingRhinos.Profiler.Client.Model
{
   public abstract class ViewModelBase : PropertyChangedBase
   {
   }
}
