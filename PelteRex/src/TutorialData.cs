/*
 * Asset holding one tutorial's ordered steps, built by ParseCSV from CSV text. The first line
 * names the columns, which are matched without regard to case after trimming and byte-order-mark
 * removal. Columns may therefore come in any order or be missing. Each later non-blank line
 * becomes one TutorialStep. Missing or short columns read as empty strings, which become 0 for
 * numbers and true for showDialogBox.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TutorialData", menuName = "Tutorial/TutorialData")]
public class TutorialData : ScriptableObject
{
    public string tutorialID;
    public List<TutorialStep> steps = new();

    public void ParseCSV(string csvContent)
    {
        // Clearing first means a re-parse replaces the old steps, and empty input leaves none.
        steps.Clear();
        
        if (string.IsNullOrEmpty(csvContent))
            return;

        // Rows are split on '\n' before quotes are handled, so each step must sit on one line. A
        // trailing '\r' is removed by trimming.
        string[] lines = csvContent.Split('\n');
        // At least a header line plus one more line is needed to produce any step.
        if (lines.Length < 2) return;

        List<string> headers = ParseCSVLine(lines[0]);
        ColumnIndices indices = GetColumnIndices(headers);

        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (string.IsNullOrEmpty(line))
                continue;

            List<string> values = ParseCSVLine(line);
            if (values.Count == 0)
                continue;

            steps.Add(CreateStep(values, indices));
        }
    }

    private TutorialStep CreateStep(List<string> values, ColumnIndices indices)
    {
        return new TutorialStep
        {
            characterName = GetValue(values, indices.CharacterName),
            dialogText = GetValue(values, indices.DialogText),
            highlightObjectName = GetValue(values, indices.HighlightObject),
            clickObjectName = GetValue(values, indices.ClickObject),
            expressionID = ParseInt(GetValue(values, indices.Expression)),
            dialogBoxPositionID = ParseInt(GetValue(values, indices.DialogPosition)),
            characterImagePositionID = ParseInt(GetValue(values, indices.CharacterPosition)),
            showDialogBox = ParseBool(GetValue(values, indices.ShowDialog))
        };
    }

    /// <summary>
    /// A quote toggles quoted mode and is itself dropped, and commas inside quotes stay in the
    /// field. For example, "a,b",c gives [a,b] and [c], while "say ""hi""" gives say hi.
    /// </summary>
    private List<string> ParseCSVLine(string line)
    {
        var result = new List<string>();
        bool inQuotes = false;
        string current = "";

        foreach (char c in line)
        {
            if (c == '\"')
            {
                inQuotes = !inQuotes;
            }
            else if (c == ',' && !inQuotes)
            {
                result.Add(current.Trim());
                current = "";
            }
            else
            {
                current += c;
            }
        }
        
        // The last field is added after the loop, so "a," yields two fields, "a" and "".
        result.Add(current.Trim());
        return result;
    }

    private ColumnIndices GetColumnIndices(List<string> headers)
    {
        return new ColumnIndices
        {
            CharacterName = FindIndex(headers, "CharacterName"),
            DialogText = FindIndex(headers, "DialogText"),
            HighlightObject = FindIndex(headers, "HighlightObjectName"),
            ClickObject = FindIndex(headers, "ClickObjectName"),
            Expression = FindIndex(headers, "ExpressionID"),
            DialogPosition = FindIndex(headers, "DialogBoxPositionID"),
            CharacterPosition = FindIndex(headers, "CharacterImagePositionID"),
            ShowDialog = FindIndex(headers, "ShowDialogBox")
        };
    }

    private int FindIndex(List<string> headers, string columnName)
    {
        for (int i = 0; i < headers.Count; i++)
        {
            // The byte-order mark (U+FEFF) is stripped so that a file saved with one still matches
            // its first column name.
            if (headers[i].Trim().Replace("\uFEFF", "").Equals(columnName, System.StringComparison.OrdinalIgnoreCase))
                return i;
        }
        // -1 marks a missing column, and GetValue turns it into "".
        return -1;
    }

    private string GetValue(List<string> values, int index)
    {
        return (index >= 0 && index < values.Count) ? values[index] : "";
    }

    private int ParseInt(string value)
    {
        // Empty or non-numeric text becomes 0.
        return int.TryParse(value, out var result) ? result : 0;
    }

    private bool ParseBool(string value)
    {
        // Only "0" or "false" in any letter case gives false. Empty text, "no" and anything else
        // give true.
        if (string.IsNullOrEmpty(value)) return true;
        return !value.Equals("0") && !value.ToLower().Equals("false");
    }

    private struct ColumnIndices
    {
        public int CharacterName;
        public int DialogText;
        public int HighlightObject;
        public int ClickObject;
        public int Expression;
        public int DialogPosition;
        public int CharacterPosition;
        public int ShowDialog;
    }
}
