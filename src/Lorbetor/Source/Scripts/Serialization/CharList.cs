/*
 * A serialized asset holding a character list set in the editor; GetList appends its characters to
 * the caller's list without clearing it.
 */
using BeauData;
using UnityEngine;
using System.Collections.Generic;
namespace Lorbetor {
    [CreateAssetMenu(menuName = "Lorbetor/CharList")]
    public class CharList : ScriptableObject {
        
        [SerializeField] private char[] m_List = null;

        public void GetList (List<char> outList) {
            outList.AddRange(m_List);
        }

    }
}
