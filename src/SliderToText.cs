/*
 * Mirrors this object's Slider into an InputField: the field's integer text seeds the slider at
 * start, and each slider change overwrites it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderToText : MonoBehaviour {
    public InputField inputfield;
    Slider slider;

    // Use this for initialization
    void Start () {
        slider = GetComponent<Slider>();
        slider.value = System.Convert.ToInt32(inputfield.text);
        slider.onValueChanged.AddListener(delegate {SliderChanged(); });
    }

    void SliderChanged()
    {
        inputfield.text = slider.value.ToString();

    }
}
