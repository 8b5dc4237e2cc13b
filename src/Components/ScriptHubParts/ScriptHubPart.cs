using Lorbetor;
using BeauPools;
using LorbetorCode;

namespace Lorbetor
{
    /**********************************************************************/
    public class ScriptHubPart : Part
    {
    }
}
