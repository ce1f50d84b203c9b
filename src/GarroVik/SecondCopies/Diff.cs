/*
 * Pairs an edit operation with a text fragment in Diff, which compares by value: two Diff objects
 * are equal when both the operation and the text match. A static helper class provides a list
 * splice and a begin/end substring. A struct bundles the NSData, URL response and error of one
 * request.
 */
using System;
using System.Collections.Generic;
using Foundation;


namespace GarroVik
{
  public class Diff
  {
    public Operation operation;

    public string text;

    public Diff(Operation operation, string text)
    {
      // Construct a diff with the specified operation and text.
      this.operation = operation;
      this.text = text;
    }
    public override string ToString()
    {
      // Shows each newline as a pilcrow, so a multi-line fragment prints on one line.
      string prettyText = this.text.Replace('\n', '¶');
      return "Diff(" + this.operation + ",\"" + prettyText + "\")";
    }
    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      Diff a = obj as Diff;

      if (a == null)
      {
        return false;
      }

      return (a.operation == this.operation) && (a.text == this.text);
    }

    public bool Equals(Diff obj)
    {
      if (obj == null)
      {
        return false;
      }

      return (obj.operation == this.operation) && (obj.text == this.text);
    }

    /// <summary>
    /// XORs the text and operation hashes, matching Equals, which compares those same two fields; a
    /// null text throws here.
    /// </summary>
    public override int GetHashCode()
    {
      return text.GetHashCode() ^ operation.GetHashCode();
    }

  }

  internal static class CompatibilityExtensions
  {
    /// <summary>
    /// Removes count items at start, inserts objects there and returns the removed run; for
    /// [a,b,c,d] with start 1, count 2 and object x, the list becomes [a,x,d] and [b,c] is
    /// returned.
    /// </summary>
    public static List<T> Splice<T>(List<T> input, int start, int count, params T[] objects)
    {
      var deletedPortion = input.GetRange(start, count);
      input.RemoveRange(start, count);
      input.InsertRange(start, objects);

      return deletedPortion;
    }

    /// <summary>
    /// Takes an exclusive end index rather than a length: ("hello", 1, 3) gives Substring(1, 2),
    /// which is "el".
    /// </summary>
    public static string JavaSubstring(string s, int begin, int end)
    {
      return s.Substring(begin, end - begin);
    }
  }

  public struct SendSynchronousRequestResult
  {
    public NSData Data { get; set; }
    public NSUrlResponse Response { get; set; }
    public NSError Error { get; set; }
  }
}
