// Stand-in for macOS (Foundation): NSSortDescriptor, a key and a direction (a table column's sort).
namespace Foundation
{
    [Register("NSSortDescriptor", true)]
    public class NSSortDescriptor : NSObject
    {
        public NSSortDescriptor(string key, bool ascending)
        {
            Key = key;
            Ascending = ascending;
        }

        public string Key { get; }
        public bool Ascending { get; }

        public override bool IsEqual(NSObject anObject) => anObject is NSSortDescriptor d && d.Key == Key && d.Ascending == Ascending;
        public override int GetHashCode() => (Key ?? "").GetHashCode() ^ Ascending.GetHashCode();
        public override nuint GetNativeHash() => (nuint)(ulong)(uint)GetHashCode();
    }
}
