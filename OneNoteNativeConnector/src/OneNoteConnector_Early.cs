/*
 * Declares an internal class with no fields, properties or methods.
 */
namespace OneNoteNativeConnector
{
    class OneNoteConnector_Early
    {
    }
}
