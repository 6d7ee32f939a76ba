/*
 * Keeps a clickable UI button's color and sprite in step with the MusicPlayer singleton's mute
 * state. Start paints the current state and subscribes to MuteStateChangedEvent. A click only
 * calls toggleMute, and the button is repainted when the player raises that event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameScene
{
    public class VolumeSwitch : MonoBehaviour, IPointerClickHandler
    {
        public Image ImageBtn;
        public Color ColorWhenMute;
        public Color ColorWhenNotMute;
        public Sprite SpriteWhenMute;
        public Sprite SpriteWhenNotMute;
        
        private MusicPlayer _musicController;
        
        void Start()
        {
            _musicController = MusicPlayer.instance;
            SyncImageBtnColor(_musicController.isMuted);
            _musicController.MuteStateChangedEvent += MusicControllerOnMuteStateChangedEvent;
        }

        void OnDestroy()
        {
            // Removes the handler added in Start so the long-lived player stops calling into this
            // destroyed button.
            _musicController.MuteStateChangedEvent -= MusicControllerOnMuteStateChangedEvent;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _musicController.toggleMute();
        }

        void MusicControllerOnMuteStateChangedEvent(bool isMute)
        {
            SyncImageBtnColor(isMute);
        }

        void SyncImageBtnColor(bool isMute)
        {
            ImageBtn.color = isMute ? ColorWhenMute : ColorWhenNotMute;
            ImageBtn.sprite = isMute ? SpriteWhenMute : SpriteWhenNotMute;
        }
    }
}
