/*
 * Fills an item info panel with the name and intro. For a bicycle with attributes it also sets
 * three sliders, inverted so that lower values read higher.
 */
using UnityEngine.UI;
using UnityEngine;

public class EquipDescribe : MonoBehaviour
{
    public Text nameText;
    public Slider weightSlider;
    public Slider postureSlider;
    public Slider aerodynamicSlider;
    public Text desText;

    public void Show(EquipInfo equip)
    {
        gameObject.SetActive(true);
        nameText.text = equip.name;
        if (equip.attribute != null && equip.type == "bicycle")
        {
            // Weight maps 5..15 onto 1..0, so 10 gives 0.5; posture and aerodynamics use 0.7..1.2
            // the same way.
            weightSlider.value = 1-(equip.attribute.weight - 5)/(15-5);
            postureSlider.value = 1-(equip.attribute.posture - 0.7f)/(1.2f-0.7f);
            aerodynamicSlider.value = 1-(equip.attribute.aerodynamic - 0.7f)/(1.2f-0.7f);
        }
        desText.text = equip.intro;
    }
}
