/*
 * Loads recipes from a text asset at Awake into a table of six fields per line, and answers
 * lookups by the first field. CheckRecipe returns the other five fields of the first matching
 * line. It returns an empty list when no line matches, and it needs Awake to have run first.
 */
using UnityEngine;
using System.Collections;

public class Recipes : MonoBehaviour
{
    public TextAsset recipesRAW;
    string[,] recipes;

    void Awake()
    {
        ParseRecipes();
    }

    public ArrayList CheckRecipe(string _recipe)
    {
        ArrayList recipeInfo = new ArrayList();

        // A linear scan; only the first line whose first field equals the name is used.
        for (int i = 0; i < recipes.GetLength(0); i++)
        {
            if (recipes[i, 0] == _recipe)
            {
                recipeInfo.Add(recipes[i, 1]);
                recipeInfo.Add(recipes[i, 2]);
                recipeInfo.Add(recipes[i, 3]);
                recipeInfo.Add(recipes[i, 4]);
                recipeInfo.Add(recipes[i, 5]);
                break;
            }
        }

        return recipeInfo;
    }

    void ParseRecipes()
    {
        ArrayList recipesLocal = new ArrayList();
        // Each line must hold at least six '-' separated fields, or the parse throws; blank lines
        // (as a trailing newline leaves) are skipped.
        recipesLocal.AddRange(recipesRAW.text.Split(new char[] {'\n'}, System.StringSplitOptions.RemoveEmptyEntries));
        recipes = new string[recipesLocal.Count, 6];

        for (int cnt = 0; cnt < recipesLocal.Count; cnt++)
        {
            // Fields after the sixth are dropped, so "a-b-c-d-e-f-g" stores a to f.
            recipes[cnt, 0] = recipesLocal[cnt].ToString().Split('-')[0];
            recipes[cnt, 1] = recipesLocal[cnt].ToString().Split('-')[1];
            recipes[cnt, 2] = recipesLocal[cnt].ToString().Split('-')[2];
            recipes[cnt, 3] = recipesLocal[cnt].ToString().Split('-')[3];
            recipes[cnt, 4] = recipesLocal[cnt].ToString().Split('-')[4];
            recipes[cnt, 5] = recipesLocal[cnt].ToString().Split('-')[5];
        }
    }

}
