/*
 * Holds a settable name and id; the id-taking constructor leaves Name null.
 */
namespace GarroVik
{
    public class MenuContent
    {
        public string Name { get; set; }

        public string Id { get; set; }
        public MenuContent(string id)
        {
            Id = id;
        }
        public MenuContent(){}
    }
}
