/*
 * Declares a public class that has no fields, methods or state.
 */
using FileParser;
using System.Windows.Controls;

namespace Asset_Editor
{
    public class GetLinkedDetails
    {
    }
}
