/*
 * Holds the current sort state for a grid: the value resolver for the chosen column, the column's
 * name and the direction. Choosing the same resolver again flips the direction, while a new
 * resolver starts at descending. Setting a non-empty column name records a Sorting tracking event
 * once a resolver has made the sort defined, so callers set the resolver before the name. The
 * IsSortedBy properties tell the view which column is active and in which direction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Model.Sorting
{
   public class SortSpecification<T>
   {
      private readonly ITrackingService trackingService;
      private Func<T, KeyValuePair<string, object>> sortColumnResolver;
      private string columnName;

      public SortSpecification(ITrackingService trackingService)
      {
         this.trackingService = trackingService;
         // An empty name skips tracking, and IsUndefined starts true, so nothing is sorted until a
         // resolver is assigned.
         this.ColumnName = "";
         this.IsUndefined = true;
      }

      public Func<T, KeyValuePair<string, object>> SortColumnResolver
      {
         get { return sortColumnResolver; }
         set
         {
            // A non-null resolver marks the sort defined; nothing in this setter sets IsUndefined
            // back to true.
            if (value != null) IsUndefined = false;
            // Reassigning the current resolver toggles the direction, for example from Descending
            // to Ascending, instead of resetting it.
            if (sortColumnResolver == value)
            {
               this.ChangeDirection();
               return;
            }
            sortColumnResolver = value;
            Direction = ListSortDirection.Descending;
         }
      }

      public string ColumnName
      {
         get { return columnName; }
         set
         {
            columnName = value;
            // A null name, an empty name or an undefined sort is not tracked.
            if (string.IsNullOrEmpty(columnName) || IsUndefined) return;
            trackingService.Track("Sorting", columnName);
         }
      }

      public ListSortDirection Direction { get; set; }

      public bool IsUndefined { get; set; }

      public void ChangeDirection()
      {
         if (this.Direction == ListSortDirection.Ascending)
            this.Direction = ListSortDirection.Descending;
         else
            this.Direction = ListSortDirection.Ascending;
      }

      public bool? IsSortedDescendingByShortSql
      {
         // Returns null when another column is sorted, and otherwise true for descending and false
         // for ascending; ColumnName must not be null, or these getters throw.
         get { return ColumnName.Equals("ShortSql") ? (bool?)(ColumnName.Equals("ShortSql") && this.Direction == ListSortDirection.Descending) : null; }
      }

      public bool? IsSortedDescendingByQueryCount
      {
         get { return ColumnName.Equals("QueryCount") ? (bool?)(ColumnName.Equals("QueryCount") && this.Direction == ListSortDirection.Descending) : null; }
      }

      public bool? IsSortedDescendingByAvgDuration
      {
         get { return ColumnName.Equals("AvgDuration") ? (bool?)(ColumnName.Equals("AvgDuration") && this.Direction == ListSortDirection.Descending) : null; }
      }

      public bool? IsSortedDescendingByRowCount
      {
         get { return ColumnName.Equals("RowCount") ? (bool?)(ColumnName.Equals("RowCount") && this.Direction == ListSortDirection.Descending) : null; }
      }

      public bool? IsSortedDescendingByDuration
      {
         get { return ColumnName.Equals("Duration") ? (bool?)(ColumnName.Equals("Duration") && this.Direction == ListSortDirection.Descending) : null; }
      }

      public bool? IsSortedDescendingByAlerts
      {
         get { return ColumnName.Equals("Alerts") ? (bool?)(ColumnName.Equals("Alerts") && this.Direction == ListSortDirection.Descending) : null; }
      }

      public bool? IsSortedDescendingByCount
      {
         get { return ColumnName.Equals("Count") ? (bool?)(ColumnName.Equals("Count") && this.Direction == ListSortDirection.Descending) : null; }
      }

      public bool IsSortedByShortSql
      {
         get { return ColumnName.Equals("ShortSql") ? true : false; }
      }

      public bool IsSortedByQueryCount
      {
         get { return ColumnName.Equals("QueryCount") ? true : false; }
      }

      public bool IsSortedByAvgDuration
      {
         get { return ColumnName.Equals("AvgDuration") ? true : false; }
      }

      public bool IsSortedByRowCount
      {
         get { return ColumnName.Equals("RowCount") ? true : false; }
      }

      public bool IsSortedByDuration
      {
         get { return ColumnName.Equals("Duration") ? true : false; }
      }

      public bool IsSortedByAlerts
      {
         get { return ColumnName.Equals("Alerts") ? true : false; }
      }

      /// <summary>
      /// It is typed bool? like the descending flags, but Equals always yields true or false here.
      /// </summary>
      public bool? IsSortedByCount
      {
         get { return ColumnName.Equals("Count"); }
      }
   }
}
