/*
 * Pairs the connection id and the map id that tie cells or tables to one XML mapping.
 */
namespace ALVOVIA.SpreadsheetLight.Extensions
{
    public class SLXmlMap
    {
        public uint ConnectionId { get; set; }
        public uint MapId { get; set; }
    }
}
