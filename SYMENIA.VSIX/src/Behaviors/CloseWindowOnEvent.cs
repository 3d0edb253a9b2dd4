/*
 * Closes a Window when a view model raises a close request. Setting the CloseWindowEventSource
 * attached property on a Window subscribes to the source's CloseWindow event and records the
 * source-to-window pair in one static dictionary shared by all windows. When the event fires, the
 * handler looks up the sender in that dictionary, copies the requested DialogResult to the window
 * and closes it. Changing or clearing the property unsubscribes the old source and drops its
 * entry. Every access to the dictionary goes through one lock.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft;
using SYMENIA.VSIX.Behaviors.Contracts;

namespace SYMENIA.VSIX.Behaviors
{
	public static class CloseWindowOnEvent
	{
		public static readonly DependencyProperty CloseWindowEventSourceProperty =
			DependencyProperty.RegisterAttached("CloseWindowEventSource",
			typeof(ICloseWindowEventSource),
			typeof(CloseWindowOnEvent),
			new PropertyMetadata(null, OnCloseWindowEventSourcePropertyChanged));

		public static ICloseWindowEventSource GetCloseWindowEventSource(DependencyObject boundObj)
		{
			Assumes.NotNull(boundObj);
			return (ICloseWindowEventSource)boundObj.GetValue(CloseWindowEventSourceProperty);
		}

		public static void SetCloseWindowEventSource(DependencyObject boundObj, ICloseWindowEventSource value)
		{
			Assumes.NotNull(boundObj);
			boundObj.SetValue(CloseWindowEventSourceProperty, value);
		}

		/// <summary>
		/// Keyed by event source, so each source maps to one window, and assigning the same source
		/// to another window replaces the earlier entry.
		/// </summary>
		static Dictionary<ICloseWindowEventSource, Window> _eventSourceToWindowMap =
			new Dictionary<ICloseWindowEventSource, Window>();

		static object _eventSourceToWindowMapLock = new object();

		static void OnCloseWindowEventSourcePropertyChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs args)
		{
			Window boundWindow = dpo as Window;
			// Only Windows can be closed, so values set on other elements are ignored.
			if (boundWindow == null) return;

			var oldEventSource = args.OldValue as ICloseWindowEventSource;
			var newEventSource = args.NewValue as ICloseWindowEventSource;

			if (oldEventSource != null)
			{
				// The old source is unhooked and forgotten so that it can no longer close this
				// window.
				oldEventSource.CloseWindow -= OnCloseWindowEvent;
				lock (_eventSourceToWindowMapLock)
					if (_eventSourceToWindowMap.ContainsKey(oldEventSource))
						_eventSourceToWindowMap.Remove(oldEventSource);
			}
			if (newEventSource != null)
			{
				newEventSource.CloseWindow += OnCloseWindowEvent;
				lock (_eventSourceToWindowMapLock)
					_eventSourceToWindowMap[newEventSource] = boundWindow;
			}
		}

		static void OnCloseWindowEvent(object sender, CloseWindowEventSourceEventArgs e)
		{
			var closeWindowSource = sender as ICloseWindowEventSource;
			// A sender that is not an event source, or that has no entry in the map, is ignored.
			if (closeWindowSource == null) return;
			lock (_eventSourceToWindowMapLock)
			{
				if (_eventSourceToWindowMap.TryGetValue(closeWindowSource, out var window))
				{
					// The result is set before Close so that a caller waiting on ShowDialog can
					// read it.
					window.DialogResult = e.DialogResult;
					window.Close();
				}
			}
		}
	}
}
