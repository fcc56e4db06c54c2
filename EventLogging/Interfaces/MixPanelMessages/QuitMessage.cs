/*
 * Carries the total number of imports alongside the base event fields.
 */
namespace EventLogging.Interfaces.MixPanelMessages
{
  class QuitMessage :  MessageBase
  {
    public int TotalNumberOfImports { get; set; }
  }
}
