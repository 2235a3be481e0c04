/*
 * An asset holding object category names and sub-type names, each sub-type paired with hard and
 * soft damage amounts that default to 20 and 10.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectTypeDefinition : ScriptableObject {
    [Serializable]
    public class ObjectTypeEnumName {
        [Serializable]
        public class DamageAmount {
            public int HardDamage = 20;
            public int SoftDamage = 10;
        }

        [Serializable]
        public class SubTypeEnumName {
            public string[] SubTypeNames;
            public DamageAmount[] DamageAmounts;
        }

        public string[] CategoryNames;
        public List<SubTypeEnumName> SubTypeNames;
    }

    public ObjectTypeEnumName ObjectTypeEnumNames;
}
