// Stand-in for Unity Standard Assets scripts the game uses: the camera rigs LookatTarget and
// TargetFieldOfView (namespace UnityStandardAssets.Cameras) and the PauseMenu (global namespace, found by
// SceneAndURLLoader.cs). Plain stand-in: LookatTarget turns its object toward the target each frame;
// TargetFieldOfView keeps its target; PauseMenu.MenuOff just records that the menu is off.
using UnityEngine;

namespace UnityStandardAssets.Cameras
{
    public class LookatTarget : MonoBehaviour
    {
        private Transform m_Target;

        public void SetTarget(Transform newTransform)
        {
            m_Target = newTransform;
        }

        private void LateUpdate()
        {
            if (m_Target != null) transform.LookAt(m_Target);
        }
    }

    public class TargetFieldOfView : MonoBehaviour
    {
        private Transform m_Target;

        public void SetTarget(Transform newTransform)
        {
            m_Target = newTransform;
        }
    }
}

public class PauseMenu : MonoBehaviour
{
    private bool m_MenuOn;

    public void MenuOff()
    {
        m_MenuOn = false;
    }
}
