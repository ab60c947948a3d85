/*
 * Declares a public class with no members, so it holds no state and no behavior.
 */
namespace dormetro.tds.System
{
    public class ProcessHelper
    {
        
    }
}
