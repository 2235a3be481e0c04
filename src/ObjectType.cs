using System;

/// <summary>
/// One model a chunk object may take: the pool name of the model, and the category and sub type
/// indices into ObjectTypeDefinition that give its damage.
/// </summary>
[Serializable]
public class ObjectType
{
    public string TypeName;
    public int CategoryValue;
    public int SubTypeValue;
}
