/*
 * Holds a character's ID, display name and numbered expression sprites. GetExpression finds a
 * sprite by expression number.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "CharacterData", menuName = "Tutorial/CharacterData")]
public class CharacterData : ScriptableObject
{
    [System.Serializable]
    public class ExpressionData
    {
        public int expressionID;
        public string expressionName;
        public Sprite sprite;
    }

    public string characterID;
    public string displayName;
    public List<ExpressionData> expressions = new List<ExpressionData>();

    public Sprite GetExpression(int expressionID)
    {
        foreach (var exp in expressions)
        {
            if (exp.expressionID == expressionID)
                return exp.sprite;
        }
        
        // An unknown ID falls back to the first sprite. The result is null only when the list is
        // empty.
        return expressions.Count > 0 ? expressions[0].sprite : null;
    }
}
