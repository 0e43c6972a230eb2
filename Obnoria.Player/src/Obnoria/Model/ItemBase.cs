/*
 * Holds the shared id and the begin and end time span for timed items.
 */
using System;

namespace Obnoria.Model
{
  public abstract class ItemBase
  {
    public int Id { get; set; }

    public TimeSpan TimeBegin { get; set; }

    public TimeSpan TimeEnd { get; set; }
  }
}
