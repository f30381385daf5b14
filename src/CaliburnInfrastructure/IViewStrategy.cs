/*
 * A pluggable rule for choosing a view: Matches tests a context, and Locate builds the view for a
 * model type.
 */
using System;
using System.Windows;

namespace HibernatingRhinos.Profiler.Client.CaliburnInfrastructure
{
    public interface IViewStrategy
    {
        bool Matches(object context);

        UIElement Locate(Type modelType, DependencyObject displayLocation, object context);
    }
}
