/*
 * Seats the VR player in this cockpit, and stands them back up, on alternate ToggleUI calls.
 * Seating saves the player's parent, local position and scale, parents the player to the cockpit,
 * hides playerScaleObj and applies the size chosen by playerSize. Standing restores the saved
 * values. While the player is seated, Update pins their world rotation to zero so they stay level
 * as the cockpit turns.
 */
using UnityEngine;

namespace Lorbetor
{
    public class Cockpit : Part
    {
        private bool _isSeated;

        private VRPlayer _player;

        private Transform _standParent;

        private Vector3 _standPosition, _standScale;

        public PlayerSize playerSize;


        public GameObject playerScaleObj;

        private void Start()
        {
            // The player is cached once here, and ToggleUI relies on it being set.
            _player = PlayerManager.vrPlayer;
        }

        public void ToggleUI()
        {
            if (!_isSeated)
            {
                _isSeated = true;
                // seated from another cockpit, the player is first stood up from it, where they stood before
                if (_player.transform.parent != null && _player.transform.parent.TryGetComponent(out Cockpit seatedIn))
                    seatedIn.ToggleUI();
                // These values are saved after any other cockpit has released the player, so they
                // are the player's real standing values.
                _standParent = _player.transform.parent;
                _standPosition = _player.transform.localPosition;
                _standScale = _player.transform.localScale;
                _player.transform.SetParent(this.transform);
                playerScaleObj.SetActive(false);
                // Scale and seat offset grow together in the cockpit's local space: size 1 sits 1
                // unit below the cockpit origin, size 3 sits 2.5 units below and size 5 sits 4
                // units below.
                switch (playerSize)
                {
                    case PlayerSize.One:
                        _player.transform.localScale = Vector3.one * 1;
                        _player.transform.localPosition = new Vector3(0, -1, 0);
                        break;
                    case PlayerSize.Three:
                        _player.transform.localScale = Vector3.one * 3;
                        _player.transform.localPosition = new Vector3(0, -2.5f, 0);
                        break;
                    case PlayerSize.Five:
                        _player.transform.localScale = Vector3.one * 5;
                        _player.transform.localPosition = new Vector3(0, -4f, 0);
                        break;
                }
            }
            else
            {
                _isSeated = false;
                playerScaleObj.SetActive(true);
                _player.transform.SetParent(_standParent);
                _player.transform.localScale = _standScale;
                _player.transform.localPosition = _standPosition;
                // Clears any rotation left over from the seated frames.
                _player.transform.localEulerAngles = Vector3.zero;
            }
        }

        private void Update()
        {
            if (_isSeated)
            {
                _player.transform.eulerAngles = Vector3.zero;
            }
        }
        public enum PlayerSize
        {
            One,
            Three,
            Five
        }
    }
}
