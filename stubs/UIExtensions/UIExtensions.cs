// Stand-in for Unity UI Extensions (namespace UnityEngine.UI.Extensions): HorizontalScrollSnap (the
// game's customised copy with HighLight/ResetNormal/onOperation), AccordionElement (a Toggle, with the
// customised operation callback), UILineTextureRenderer and UISelectableExtension, as the game's scripts
// use them. Plain stand-in: they keep their state and draw nothing. AccordionElement calls operation
// with the new state whenever it is switched; UISelectableExtension raises OnButtonPress on pointer down
// and OnButtonHeld every frame while the pointer stays down.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        private int currentScreen;

        // Called when the user moves the snap to another screen.
        public Action onOperation;

        public int CurrentScreen()
        {
            return currentScreen;
        }

        public void SetScreen(int screenIndex)
        {
            currentScreen = screenIndex;
        }

        public void ResetScreen(int screenIndex)
        {
            currentScreen = screenIndex;
        }

        public void HighLight()
        {
        }

        public void ResetNormal()
        {
        }
    }

    public class AccordionElement : Toggle
    {
        public Action<bool> operation;

        private void Awake()
        {
            onValueChanged.AddListener(state =>
            {
                if (operation != null) operation(state);
            });
        }
    }

    public class UILineTextureRenderer : MaskableGraphic
    {
        private Vector2[] m_points = new Vector2[0];

        public Vector2[] Points
        {
            get { return m_points; }
            set { m_points = value ?? new Vector2[0]; }
        }
    }

    public class UISelectableExtension : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [Serializable]
        public class UIButtonEvent : UnityEvent<PointerEventData.InputButton>
        {
        }

        public UIButtonEvent OnButtonPress = new UIButtonEvent();
        public UIButtonEvent OnButtonHeld = new UIButtonEvent();

        private bool pressed;
        private PointerEventData.InputButton heldButton;

        public void OnPointerDown(PointerEventData eventData)
        {
            pressed = true;
            heldButton = eventData.button;
            OnButtonPress.Invoke(eventData.button);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pressed = false;
        }

        private void Update()
        {
            if (pressed) OnButtonHeld.Invoke(heldButton);
        }
    }
}
