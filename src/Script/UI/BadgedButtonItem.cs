/*
 * Binds the badged item behaviour to a standard Button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class BadgedButtonItem : BadgedItem<Button>
    {
    }
}
