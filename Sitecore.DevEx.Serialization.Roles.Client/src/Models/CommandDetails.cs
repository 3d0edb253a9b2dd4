/*
 * Pairs a console message with the colour it is printed in.
 */
using System;

namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public class CommandDetails
    {
        public string Message { get; set; }
        public ConsoleColor Color { get; set; }
    }
}
