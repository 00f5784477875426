/*
 * Turns the serialized text into a list of float glyph indices and hands it, with its length, to
 * this object's renderer through a MaterialPropertyBlock as _Text and _TextLength; Apply runs on
 * Start and again whenever inspector values change.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiraRo
{
    public class ApplyText : MonoBehaviour
    {
        [SerializeField, Multiline]
        private string text;
        [SerializeField]
        private int charsPerLine = 10;
        const string positions = "\0!\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~";

        private void Start()
        {
            Apply();
        }

        public void Apply()
        {
            Renderer rend = GetComponent<Renderer>();
            if (rend != null)
            {
                MaterialPropertyBlock block = new MaterialPropertyBlock();

                List<float> textByIndex = new List<float>();
                foreach (char c in text)
                {
                    // A space adds -1 here, then reaches the else branch, where IndexOf finds no
                    // space in positions and skips it, so a space yields exactly one -1 entry.
                    if (c == ' ')
                        textByIndex.Add(-1);
                    if (c == '\n')
                    {
                        textByIndex.Add(-1);
                        // Pads to the next multiple of charsPerLine: with 10 per line and 3
                        // entries, the newline's -1 makes 4, then six more make 10; a newline
                        // right at a full line (count 10) gives 11, then pads to 20, a whole blank
                        // row.
                        while (textByIndex.Count % charsPerLine != 0)
                            textByIndex.Add(-1);
                    }
                    else
                    {
                        // The glyph index is the character's position in positions; characters not
                        // in it add nothing.
                        int i = positions.IndexOf(c);
                        if (i < 0)
                            continue;
                        textByIndex.Add(i);
                    }

                    // The check runs after each character, so newline padding can take the count
                    // past 1024 before the loop stops.
                    if (textByIndex.Count >= 1024)
                        break;
                }
                // Empty or fully filtered text still sends one entry, so the array and the length
                // sent are never empty.
                if (textByIndex.Count == 0)
                    textByIndex.Add(0);

                block.SetFloatArray("_Text", textByIndex);
                block.SetInt("_TextLength", textByIndex.Count);

                rend.SetPropertyBlock(block);
            }
        }

        private void OnValidate()
        {
            Apply();
        }
    }
}
