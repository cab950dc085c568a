/*
 * Keeps the shared list of adjustment templates on the UI configuration event group in step with
 * one text file per template in the application's recipe folder. The constructor loads the files
 * in that folder. Adding, writing and deleting then change both the list and the folder and signal
 * AdjustmentTemplateListChanged. A template's Name doubles as its file name, which is why names
 * are compared without regard to case and why AddRecipe first makes the name unique.
 */
using iXProcess.EventGroups;
using iXProcess.Project;
using DalveRix.DataEvents;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;

namespace iXProcess.ImageAdjustment
{
    class AdjustmentTemplateManager
    {
        private UiConfigurationEventGroup _uiConfigurationEventGroup;
        private ProjectManager _projectManager;

        public AdjustmentTemplateManager(UiConfigurationEventGroup uiConfigurationEventGroup, ProjectManager projectManager)
        {
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _projectManager = projectManager;

            // The folder is read only here, at construction.
            Initialize();
        }

        private void Initialize()
        {
            // No search pattern is given, so every file in the folder is tried; files that fail to
            // read or deserialize are skipped with a warning.
            string[] recipeFiles = Directory.GetFiles(((App)Application.Current).RecipeFolder);

            List<AdjustmentTemplate> tempRecipes = new List<AdjustmentTemplate>();
            foreach (var file in recipeFiles)
            {
                try
                {
                    string text = File.ReadAllText(file);
                    string filename = Path.GetFileNameWithoutExtension(file);
                    AdjustmentTemplate recipe = JsonSerializer.Deserialize<AdjustmentTemplate>(text);

                    tempRecipes.Add(recipe);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Could not read saved template. " + e.Message);
                }
            }

            // The shared list is cleared only after all files have been read.
            _uiConfigurationEventGroup.AdjustmentTemplateList.Clear();

            foreach (var item in tempRecipes)
            {
                _uiConfigurationEventGroup.AdjustmentTemplateList.Add(item);
            }

            if (_uiConfigurationEventGroup.AdjustmentTemplateList.Count == 0)
            {
                Logger.LogWarning("No adjustment template found. Is the ProgramData area write-protected?");
                // With no templates, the selection is cleared.
                _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data = "";
            }
            _uiConfigurationEventGroup.AdjustmentTemplateListChanged.Signal();
        }

        /// <summary>
        /// Compares by reference so that a template does not clash with itself. Names are compared
        /// case-insensitively, since the name is also used as the file name.
        /// </summary>
        public bool IsRecipeNameUnique(AdjustmentTemplate recipe)
        {
            foreach (var r in _uiConfigurationEventGroup.AdjustmentTemplateList)
            {
                // Two templates whose Name is null count as a clash here.
                if (recipe != r)
                {
                    if (string.Equals(recipe.Name, r.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Strips any "(...)" suffix. Then, if any existing name contains the base name without
        /// regard to case, it appends one more than the largest bracketed number among those names.
        /// Example: the list holds "Sky" and "Sky (2)", and the incoming name is "Sky (2)". The
        /// base is "Sky", the numbers are ["2"], and the result is "Sky (3)". With only "Sky" in
        /// the list the result is "Sky (1)". Because matching is by substring, "Skyline (4)" would
        /// also count for "Sky".
        /// </summary>
        public void CheckAndFixRecipeName(ref AdjustmentTemplate recipe)
        {
            var names = _uiConfigurationEventGroup.AdjustmentTemplateList.Select((p) => p.Name).ToList();
            var parts = new List<string>();

            // Both brackets must appear somewhere in the name; everything from the first "(" on is
            // dropped and the rest trimmed.
            if ( recipe.Name.Contains("(") && recipe.Name.Contains(")"))
            {
                int ind = recipe.Name.IndexOf("(");
                recipe.Name = recipe.Name.Remove(ind).Trim();
            }
            var name = recipe.Name;
            parts = names.Where(n => n.Contains(name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (parts.Count > 0)
            {
                // Takes the text after the last "(" with ")" removed, e.g. "Sky (2)" gives "2".
                var nos = parts.Where(n => n.Contains("(")).Select(n => n.Substring(n.LastIndexOf("(") + 1).Replace(")", "")).ToList();

                int nbr = 100000;
                int maxNbr = 0;
                foreach (var no in nos)
                {
                    // A failed parse sets nbr to 0, so such text never raises the maximum.
                    int.TryParse(no, out nbr);
                    if (nbr > maxNbr)
                    {
                        maxNbr = nbr;
                    }

                }
                maxNbr++;
                recipe.Name += $" ({maxNbr})";
            }

        }
        public void AddRecipe(ref AdjustmentTemplate recipe)
        {
            // Fixes the name first so the list entry and the file both use the new name.
            // WriteRecipe's result is ignored, so the template stays listed even if writing fails.
            CheckAndFixRecipeName(ref recipe);

            _uiConfigurationEventGroup.AdjustmentTemplateList.Add(recipe);
            WriteRecipe(recipe);
        }

        public bool WriteRecipe(AdjustmentTemplate recipe)
        {
            if (recipe == null)
            {
                return false;
            }

            var options = new JsonSerializerOptions { WriteIndented = true };
            try
            {
                var json = JsonSerializer.Serialize(recipe, options);
                string fileName = recipe.Name.Trim();
                // The path is the folder plus the untrimmed Name plus ".txt", replacing any
                // existing file. A name that is not a legal file name makes this throw, which is
                // logged and returns false. Previews are invalidated only after a successful
                // write.
                File.WriteAllText(Path.Combine(((App)Application.Current).RecipeFolder, recipe.Name) + ".txt", json);
                _projectManager.InvalidatePreviews();
            }
            catch (Exception e)
            {
                Logger.LogWarning("Template editor could not export adjustment template. " + e.Message);
                return false; ;
            }

            // The change signal is sent only on success.
            _uiConfigurationEventGroup.AdjustmentTemplateListChanged.Signal();

            return true;

        }

        public bool DeleteRecipe(AdjustmentTemplate recipe)
        {
            if (recipe == null)
            {
                return false;
            }

            try
            {
                // File.Delete does not throw for a missing file, so a template without a file
                // still leaves the list; if it does throw, the list is left untouched.
                File.Delete(Path.Combine(((App)Application.Current).RecipeFolder, recipe.Name) + ".txt");
            }
            catch (Exception e)
            {
                Logger.LogWarning("Template editor Could not delete template. " + e.Message);
                return false;
            }

            try
            {
                _uiConfigurationEventGroup.AdjustmentTemplateList.Remove(recipe);

                // The selection is stored by name. If it pointed at the removed template, it moves
                // to the first remaining one, or to empty when none remain.
                if (_uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data == recipe.Name)
                {

                    if (_uiConfigurationEventGroup.AdjustmentTemplateList.Count > 0)
                    {
                        _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data = _uiConfigurationEventGroup.AdjustmentTemplateList[0].Name;
                    }
                    else
                    {
                        _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data = String.Empty;
                    }

                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("Template editor could not remove deleted template from list. " + e.Message);
                return false;
            }

            _uiConfigurationEventGroup.AdjustmentTemplateListChanged.Signal();
            return true;
        }


    }
}
