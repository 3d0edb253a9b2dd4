/*
 * Logs each discovered command's detail lines: the first goes to the console in the command's
 * colour hint, and the rest go at their own log level.
 */
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
    internal class CommandPrinter
    {
        internal static void PrintDiscoveredCommand(IItemCommand command, ILogger logger)
        {
            bool firstLine = true;
            foreach (var detail in command.ToDetails())
            {
                if (firstLine)
                {
                    logger.LogConsoleInformation(detail.message, command.DisplayColorHint);
                }
                else
                {
                    logger.Log(detail.level, detail.message);
                }

                // Cleared after the first pass, so only the first line of each command gets the
                // console colour.
                firstLine = false;
            }
        }
    }
}
