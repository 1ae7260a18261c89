using UnityEngine;

// Specify the minimum value of a float field.
public class TOD_MinAttribute : PropertyAttribute
{
    /// <summary>
    /// Only stores the bound. The attribute itself clamps nothing.
    /// </summary>
    public float min;

    public TOD_MinAttribute(float min)
    {
        this.min = min;
    }
}

// Specify the maximum value of a float field.
public class TOD_MaxAttribute : PropertyAttribute
{
    public float max;

    public TOD_MaxAttribute(float max)
    {
        this.max = max;
    }
}

// Specify the minimum/maximum value of a float field.
public class TOD_RangeAttribute : PropertyAttribute
{
    public float min;
    public float max;

    /// <summary>
    /// min is not checked against max.
    /// </summary>
    public TOD_RangeAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
