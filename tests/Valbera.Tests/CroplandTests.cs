/*
 * Tests of two CroplandWpf helpers: the change events of ObservableRangeCollection and the week
 * intervals of DateTimeHelper.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CroplandWpf.BaseClasses;
using CroplandWpf.Helpers;
using Xunit;

namespace Valbera.Tests
{
    public class CroplandTests
    {
        [Fact]
        public void RangeChangesRaiseOneResetEach()
        {
            var files = new ObservableRangeCollection<string> { "a" };
            var actions = new List<NotifyCollectionChangedAction>();
            files.CollectionChanged += (sender, e) => actions.Add(e.Action);

            files.AddRange(new[] { "b", "c", "d" });
            // A query over the collection itself, as UIMainWindowViewModel.RemoveInputFiles passes.
            files.RemoveRange(files.Where(e => e != "c"));
            files.AddRange(new[] { "e" });
            files.MoveItem("e", 0);

            Assert.Equal(new[] { "e", "c" }, files);
            // Each range call raises one Reset, not one event per item; only MoveItem raises Move,
            // which leaves e,c.
            Assert.Equal("Reset Reset Reset Move", string.Join(" ", actions));
        }

        /// <summary>
        /// Reads the clock, so a Sunday is where a wrong week shows.
        /// </summary>
        [Fact]
        public void WeekIntervalsAreTheMondayToSundayWeekOfTodayAndTheOneBefore()
        {
            DateTimeHelper.GetInterval(DateIntervalType.ThisWeek, out var thisStart, out var thisEnd);
            DateTimeHelper.GetInterval(DateIntervalType.LastWeek, out var lastStart, out var lastEnd);

            Assert.Equal(DayOfWeek.Monday, thisStart.DayOfWeek);
            Assert.InRange(DateTime.Today, thisStart, thisEnd);
            // This week ends one second before next Monday's start, and last week ends one second
            // before this week starts.
            Assert.Equal(thisStart.AddDays(7).AddSeconds(-1), thisEnd);
            Assert.Equal(thisStart.AddDays(-7), lastStart);
            Assert.Equal(thisStart.AddSeconds(-1), lastEnd);
        }
    }
}
