/*
 * Runs a UI button for one powerup slot, which animates toward a target position and scale and
 * reports clicks. Awake caches the Image, Button and RectTransform and hooks up the click handler.
 * Start shrinks the slot to zero, so it grows to full size, and each Update lerps position and
 * scale toward their targets by six times the frame time. A click fires OnUsePowerup with the type
 * and slot index unless the slot is None.
 */
using UnityEngine;
using UnityEngine.UI;
using Events;

namespace Chessrunner {
    class Powerup : MonoBehaviour {
        public int m_Index;

        public RectTransform m_RectTransform;

        public GameState.Powerup m_PowerupType;

        /// <summary>
        /// This is set from outside, and Update moves the slot toward it, so a change animates the
        /// slot instead of jumping.
        /// </summary>
        public Vector3 m_TargetLocalPosition;

        public Vector3 m_TargetLocalScale;

        private Image m_Image;
        private Button m_Button;

        void Awake ()
        {
            m_Image = GetComponent<Image>();
            m_Button = GetComponent<Button>();
            m_Button.onClick.AddListener(OnClick);
            m_RectTransform = GetComponent<RectTransform>();
        }

        void Start ()
        {
            m_RectTransform.localScale = Vector3.zero;
            m_TargetLocalScale = Vector3.one;
        }

        public void OnClick ()
        {
            // None marks an empty slot, so clicking it does nothing.
            if (m_PowerupType != GameState.Powerup.None)
                EventManager.Trigger("OnUsePowerup", m_PowerupType, m_Index);
        }

        void Update ()
        {
            m_RectTransform.localPosition = Vector3.Lerp(m_RectTransform.localPosition, m_TargetLocalPosition, Time.deltaTime * 6);
            m_RectTransform.localScale = Vector3.Lerp(m_RectTransform.localScale, m_TargetLocalScale, Time.deltaTime * 6);
        }

        public GameState.Powerup poweruptype {
            get {
                return this.m_PowerupType;
            }
            set {
                // Setting the type also swaps the image; None and any type without a case keep the
                // previous sprite.
                m_PowerupType = value;
                switch (m_PowerupType) {
                    case GameState.Powerup.Archery:
                        m_Image.sprite = Assetmanager.s_Archery;
                        break;
                    case GameState.Powerup.KingsGuard:
                        m_Image.sprite = Assetmanager.s_Kingsguard;
                        break;
                    case GameState.Powerup.Meditation:
                        m_Image.sprite = Assetmanager.s_Meditation;
                        break;
                    case GameState.Powerup.Potion:
                        m_Image.sprite = Assetmanager.s_Poison;
                        break;
                    case GameState.Powerup.RoyalWedding:
                        m_Image.sprite = Assetmanager.s_Royalwedding;
                        break;
                    case GameState.Powerup.Prayer:
                        m_Image.sprite = Assetmanager.s_Prayer;
                        break;
                    case GameState.Powerup.TwoKings:
                        m_Image.sprite = Assetmanager.s_Twokings;
                        break;
                    case GameState.Powerup.Berserk:
                        m_Image.sprite = Assetmanager.s_Berserk;
                        break;
                }
            }
        }
    }
}
