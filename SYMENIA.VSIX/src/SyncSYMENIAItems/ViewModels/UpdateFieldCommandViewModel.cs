/*
 * Turns a Sitecore serialization UpdateFieldCommand into bindable display values for one field
 * change. The constructor that takes a command asserts it is not null and then fills every
 * property from the command and its field comparison result. The parameterless constructor leaves
 * the properties unset. The left field supplies the new value and the preferred field name, and
 * the right field supplies the old value.
 */
using Microsoft;
using Sitecore.DevEx.Serialization.Client.Execution.Commands.ItemCommands;
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.WPFLibrary.Support;
using System;
using System.Linq;
using System.Reflection;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    public abstract class UpdateFieldCommandViewModel : AutoBindingObject, IItemCommandViewModel
    {
        [NotificationProperty] public abstract string FieldName { get; set; }

        [NotificationProperty] public abstract int? Version { get; set; }

        [NotificationProperty] public abstract string Language { get; set; }

        [NotificationProperty] public abstract string OldValue { get; set; }

        [NotificationProperty] public abstract string NewValue { get; set; }

        [NotificationProperty] public abstract bool LargeValue { get; set; }
        public UpdateFieldCommandViewModel() { }
        public UpdateFieldCommandViewModel(UpdateFieldCommand itemCommand)
        { Assumes.NotNull(itemCommand); PopulateProperties(itemCommand); }
        private void PopulateProperties(UpdateFieldCommand itemCommand)
        {
            // The comparison result is only exposed through a non-public instance property, so it
            // is read by reflection and cast with as.
            var fieldComparisonResult = itemCommand.GetType()
                .GetProperty("FieldComparisonResult", BindingFlags.NonPublic | BindingFlags.Instance).GetGetMethod(true)
                .Invoke(itemCommand, null) as Sitecore.DevEx.Serialization.Client.Comparison.FieldComparisonResult;
            FieldName = fieldComparisonResult.LeftField != null ? fieldComparisonResult.LeftField.NameHint : fieldComparisonResult.RightField?.NameHint;
            Version = itemCommand.Version;
            Language = itemCommand.Language;
            OldValue = fieldComparisonResult.RightField != null ? fieldComparisonResult.RightField.Value : "(not set)";
            NewValue = fieldComparisonResult.LeftField != null ? fieldComparisonResult.LeftField.Value : "(not set)";
            // Marks values that are long or span several lines. For example, a 40-character value
            // containing one newline counts as large.
            LargeValue = OldValue.Length > 100 || NewValue.Length > 100 || OldValue.Contains("\n") || NewValue.Contains("\n");
        }
    }
}
