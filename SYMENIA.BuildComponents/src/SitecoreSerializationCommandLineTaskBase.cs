/*
 * Adds module selection to the command-line task base: SelectedModules is a semicolon-separated
 * list, and IncludeExcludeModules decides whether it becomes an include list, an exclude list or
 * is ignored.
 */
namespace SYMENIA.BuildComponents
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Microsoft.Build.Framework;
    using SYMENIA.BuildComponents.Project;

    public abstract class SitecoreSerializationCommandLineTaskBase : SitecoreCommandLineTaskBase
    {
        public string SelectedModules { get; set; }

        [Required]
        public string IncludeExcludeModules { get; set; }

        #region Protected methods

        /// <summary>
        /// Appends the selection after additionalCommands and hands the result to the base.
        /// "Exclude" with "A;B" and extra "-n dev" gives "-n dev --exclude A B". An unparsed value
        /// or IncludeAll adds nothing, and Include or Exclude with no names still adds the bare
        /// flag.
        /// </summary>
        protected override StringBuilder BuildParameterString(string sicRootPath, string sicCommand, string additionalCommands)
        {
            var commandParameters = new StringBuilder(additionalCommands);

            var moduleNames = new List<string>((SelectedModules?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>()));

            var includeExcludeModulesValue = IncludeExcludeModule.IncludeAll;

            if (!Enum.TryParse<IncludeExcludeModule>(IncludeExcludeModules, out includeExcludeModulesValue))
            {
                includeExcludeModulesValue = IncludeExcludeModule.IncludeAll;
            }

            switch (includeExcludeModulesValue)
            {
                case IncludeExcludeModule.Exclude:
                    commandParameters.Append(" --exclude");
                    moduleNames.ForEach(m => commandParameters.Append(" " + m));
                    break;
                case IncludeExcludeModule.Include:
                    commandParameters.Append(" --include");
                    moduleNames.ForEach(m => commandParameters.Append(" " + m));
                    break;
                case IncludeExcludeModule.IncludeAll:
                    break;
            }

            return base.BuildParameterString(sicRootPath, sicCommand, commandParameters.ToString());
        }

        #endregion Protected methods
    }
}
