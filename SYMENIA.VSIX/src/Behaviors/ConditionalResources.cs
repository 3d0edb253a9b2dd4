using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft;
using SYMENIA.VSIX.WPFSupport;

namespace SYMENIA.VSIX.Behaviors
{
	/// <summary>
	/// Help to get things set up and cleaned right. The use-case is you have resources delivered in context of a 
	/// MergedDictionary in XAML, and you do some runtime optimization of components, but you end up wit dead/unused
	/// resources laying around.
	/// 
	/// Tip: Use the `ConditionalResourceDictionary` in XAML for more natural behavior with this, will prevent multiple
	/// instances of that same resource dictionary to give an easier control experience. You can also do this in code.
	/// 
	/// Assumptions:
	///
	///		- You cannot have the same resource dictionary multiple times in the usage layer
	///		- Every resource dictionary should be dynamic to the caller
	///
	/// Warnings:
	/// - This assumes a context on the VSIX SDK perspective..
	/// </summary>
	public static class ConditionalResources
	{
		public static readonly DependencyProperty OnlyIncludeDictionaryConditionProperty =
			DependencyProperty.RegisterAttached(
				"OnlyIncludeDictionaryCondition",
				typeof(string),
				typeof(ConditionalResources),
				new PropertyMetadata(null, OnOnlyIncludeDictionaryConditionChanged));

		public static string GetOnlyIncludeDictionaryCondition(DependencyObject boundObj)
		{
			Assumes.NotNull(boundObj);
			return (string)boundObj.GetValue(OnlyIncludeDictionaryConditionProperty);
		}
		public static void SetOnlyIncludeDictionaryCondition(DependencyObject boundObj, string value)
		{
			Assumes.NotNull(boundObj);
			boundObj.SetValue(OnlyIncludeDictionaryConditionProperty, value);
		}

		/// <summary>
		/// Filtering waits for Initialized because merged dictionaries declared in XAML may not be
		/// filled yet when the attached property is set.
		/// </summary>
		static void OnOnlyIncludeDictionaryConditionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Initialized defer to load time
			((Control)d).Initialized += ConditionalResources_Initialized;
		}

		private static void ConditionalResources_Initialized(object sender, System.EventArgs e)
		{
			Control thisControl = sender as Control;

			// Get conditional
			string condition = GetOnlyIncludeDictionaryCondition(thisControl);

			// Only the control's own Resources are filtered. Dictionaries merged further up the
			// tree are left alone.
			ConditionalResources.RemoveResourceDictionaryByCondition(condition, thisControl.Resources);
		}

		/// <summary>
		/// Recursive.. re-entrant method to help clear resources on when we have a designated dictionary to filter
		/// priority for. Compile-level alternative for control-type dynamics.
		/// </summary>
		private static void RemoveResourceDictionaryByCondition(string condition, ResourceDictionary ownerDictionary)
		{
			// Removals are collected and applied after the loop, because changing
			// MergedDictionaries while enumerating it throws.
			List<ResourceDictionary> toRemove = new List<ResourceDictionary>();
			foreach (ResourceDictionary d in ownerDictionary.MergedDictionaries)
			{
				// A conditional dictionary whose Condition differs from the control's is dropped,
				// along with everything merged into it. A matching one or a plain dictionary is
				// kept and searched for nested conditional dictionaries. A null condition keeps
				// only conditional dictionaries whose Condition is also null.
				if (d is ConditionalResourceDictionary)
				{
					// Case 1: The dictionary is a conditional resource dictionary, and as such has an indication here
					if(((ConditionalResourceDictionary)d).Condition != condition)
					{
						toRemove.Add(d);
					}
					else
					{
						// Re-entrant..
						ConditionalResources.RemoveResourceDictionaryByCondition(condition, d);
					}
				}
				else
				{
					// Re-entrant..
					ConditionalResources.RemoveResourceDictionaryByCondition(condition, d);
				}
			}
			toRemove.ForEach(d => ownerDictionary.MergedDictionaries.Remove(d));
		}
	}
}
