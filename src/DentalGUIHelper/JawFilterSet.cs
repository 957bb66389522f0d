/*
 * Splits the files matched for one filter group into a combined, a lower-jaw and an upper-jaw
 * FileFilterModel, and later attaches them to a tree root. The constructor builds the three
 * models, and GetRequiredFiles and GetOptionalFiles fill them, routing each file by the jaw type
 * parsed from its name when the group separates jaws. ApplyCustomFunctionsAsync adds one node per
 * custom function under the combined model and records whether a required custom file is missing.
 * AddTo hangs the non-empty models on a root, and UpdateState sets their checked and enabled
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.FileFilters;

namespace DentalGUIHelper;

public class JawFilterSet
    {
        public JawFilterSet(FilterInfoModel fim, FilterGroup fg, FilterGroupMatchInfo fgmi)
        {
            _fg = fg;
            _fgmi = fgmi;
            _fim = fim;
            _ffm = new FileFilterModel(fg.Description);
            // The jaw models get translated labels, and only the combined model takes the
            // required-missing and disabled state from the match info.
            _ffmL = new FileFilterModel(fg.Description, ConfigBase.Translation["FileFilter.lowerjaw"]);
            _ffmU = new FileFilterModel(fg.Description, ConfigBase.Translation["FileFilter.upperjaw"]);
            _ffm.IsAdditionalInfoVisibile = fg.IsAdditionalInfo;
            _ffmL.IsAdditionalInfoVisibile = fg.IsAdditionalInfo;
            _ffmU.IsAdditionalInfoVisibile = fg.IsAdditionalInfo;
            _ffm.IsRequiredMissing = _fgmi.RequiredMissing;
            _ffm.IsEnabled = !_fgmi.RequiredMissing;
        }
        
        public void GetOptionalFiles()
        {
            foreach(string file in _fgmi.OptionalFiles)
            {
                if(_fg.IsSeparateJaws)
                {
                    // A jaw type other than lower, upper or unspecified adds the file nowhere.
                    FileNameParser.JawTypes jawType = FileNameParser.ParseJawType(file, _fim.ProjectId);
                    if(jawType == FileNameParser.JawTypes.LowerJaw)
                    {
                        FilterInfoModel.CreateFileFilterModel(_fim, _ffmL, file, _fg, false, false);
                    }
                    if(jawType == FileNameParser.JawTypes.UpperJaw)
                    {
                        FilterInfoModel.CreateFileFilterModel(_fim, _ffmU, file, _fg, false, false);
                    }
                    if(jawType == FileNameParser.JawTypes.Unspecified)
                    {
                        FilterInfoModel.CreateFileFilterModel(_fim, _ffm, file, _fg, false, false);
                    }
                }
                else
                {
                    FilterInfoModel.CreateFileFilterModel(_fim, _ffm, file, _fg, false, false);
                }
            }
        }

        /// <summary>
        /// The routing is the same as in GetOptionalFiles, but true is passed as the first flag to
        /// CreateFileFilterModel.
        /// </summary>
        public void GetRequiredFiles()
        {
            foreach(string file in _fgmi.RequiredFiles)
            {
                if(_fg.IsSeparateJaws)
                {
                    FileNameParser.JawTypes jawType = FileNameParser.ParseJawType(file, _fim.ProjectId);
                    if(jawType == FileNameParser.JawTypes.LowerJaw)
                    {
                        FilterInfoModel.CreateFileFilterModel(_fim, _ffmL, file, _fg, true, false);
                    }
                    if(jawType == FileNameParser.JawTypes.UpperJaw)
                    {
                        FilterInfoModel.CreateFileFilterModel(_fim, _ffmU, file, _fg, true, false);
                    }
                    if(jawType == FileNameParser.JawTypes.Unspecified)
                    {
                        FilterInfoModel.CreateFileFilterModel(_fim, _ffm, file, _fg, true, false);
                    }
                }
                else
                {
                    FilterInfoModel.CreateFileFilterModel(_fim, _ffm, file, _fg, true, false);
                }
            }
        }

        public async Task ApplyCustomFunctionsAsync(IFilterCustomFunctionService customFilterService, System.Threading.CancellationToken ct, bool useAwait = true)
        {
            // The flags are reset on each run, so they describe only the latest pass. UpdateState
            // reads anyCustomFunctionFileMissing, so it must run after this method.
            anyCustomFunctionFileMissing = false;
            anyCustomFunctionFileMissingButChecked = false;
            if(_fg.CustomFunctions != null)
            {
                foreach(var cf in _fg.CustomFunctions)
                {
                    IFilterCustomFunctionHandler? cfh = customFilterService.GetFilterCustomFunctionHandler(cf.Id, _fim.WorkingDir, _fim.ProjectId);

                    Func<IEnumerable<string>>? getFilesFromHandler = null;
                    bool anyRequiredMissing = false;
                    List<string> requiredFiles = new();
                    if (cfh is not null) {
                        getFilesFromHandler = cfh.GetFilesRequired;
                    }
                    
                    FileFilterModel customffm = new FileFilterModel(customFilterService == null ? cf.Id : customFilterService.GetCustomFunctionIdTranslation(cf.Id))
                    {
                        IsAdditionalInfoVisibile = _fg.IsAdditionalInfo,
                        CustomFunctionHandler = cfh,
                        DoNotUseChildrenElementsForSelectedFilesGeneration = true
                    };
                    
                    // No handler means no files, and a required function then counts as missing.
                    if (getFilesFromHandler is null)
                    {
                        //handle empty case
                        getFilesFromHandler = () => new List<string>();
                        anyRequiredMissing |= cf.IsRequired;
                    }

                    var files = getFilesFromHandler();
                    foreach(string file in files)
                    {
                        // Cancellation is honoured only when useAwait is true. It returns before
                        // the current custom node is added, while the nodes from earlier functions
                        // stay under the combined model.
                        if (useAwait) {
                            if (ct.IsCancellationRequested)
                            {
                                return;
                            }
                        }
                        Func<bool> fileExistsCheck = () => File.Exists(file);
                        
                        bool fileExists;
                        // With useAwait false nothing is awaited, so the whole method runs
                        // synchronously and returns a completed Task.
                        if (useAwait) {
                            fileExists = await Task.Run(fileExistsCheck);    
                        } else {
                            fileExists = fileExistsCheck();
                        }
                        if (useAwait) {
                            if (ct.IsCancellationRequested)
                            {
                                return;
                            }
                        }

                        // A missing file marks the node as missing only when its function is
                        // required; an optional function just skips the file.
                        if(!fileExists)
                        {
                            anyRequiredMissing |= cf.IsRequired;
                            continue;
                        }
                        requiredFiles.Add(file);
                    }
                    
                    customffm.ShouldHaveChilden = true;
                    customffm.PropertyChanged += _fim._root_PropertyChanged;
                    // Custom nodes always go under the combined model, even when the group
                    // separates jaws.
                    _ffm.Add(customffm);
                    customffm.IsRequiredMissing = anyRequiredMissing;
                    customffm.IsMandatory = cf.IsRequired;
                    customffm.ForceSynchronizeItemSelectionChildren = true;
                    // The missing state is ORed upward into the combined model and the owning
                    // FilterInfoModel, and it is never cleared here.
                    _fim.IsRequiredMissing |= customffm.IsRequiredMissing;
                    _ffm.IsRequiredMissing |= customffm.IsRequiredMissing;
                    // Each existing file becomes a mandatory child of the custom node.
                    foreach (string requiredFile in requiredFiles)
                    {
                        var ffm = FilterInfoModel.CreateFileFilterModel(_fim, customffm, requiredFile, _fg, true, false); 
                        ffm.IsMandatory = true;
                    }
                    if(customffm.IsRequiredMissing)
                    {
                        customffm.IsChecked = false;
                        customffm.IsEnabled = false;
                    }
                    else
                    {
                        // A complete function with no existing files stays disabled.
                        customffm.IsEnabled = customffm.Count > 0;
                    }

                    anyCustomFunctionFileMissing |= customffm.IsRequiredMissing;
                    anyCustomFunctionFileMissingButChecked |= customffm.IsRequiredMissing && (customffm.IsChecked ?? true);
                    customffm.VerifyCheckState();
                }
            }
        }

        /// <summary>
        /// A model with a single child is flattened: the child goes straight under root and the
        /// group node is dropped. Example: one lower-jaw file gives root that file's node, while
        /// two give root the lower-jaw node holding both. Counts are read at call time, so files
        /// and custom nodes must be added before this call.
        /// </summary>
        public void AddTo(FileFilterModel root)
        {
            if(_ffm.Count > 0)
            {
                if(_ffm.Count == 1)
                {
                    root.Add(_ffm[0]);
                }
                else
                {
                    root.Add(_ffm);
                }
            }
            if(_ffmL.Count > 0)
            {
                if(_ffmL.Count == 1)
                {
                    root.Add(_ffmL[0]);
                }
                else
                {
                    root.Add(_ffmL);
                }
            }
            if(_ffmU.Count > 0)
            {
                if(_ffmU.Count == 1)
                {
                    root.Add(_ffmU[0]);
                }
                else
                {
                    root.Add(_ffmU);
                }
            }
        }

        public void UpdateState()
        {
            // No match, a missing required file or a missing required custom function file
            // disables and unchecks all three models.
            if(!_fgmi.HasMatch || _fgmi.RequiredMissing || anyCustomFunctionFileMissing)
            {
                _ffm.IsChecked = false;
                _ffm.IsEnabled = false;
                _ffmL.IsChecked = false;
                _ffmL.IsEnabled = false;
                _ffmU.IsChecked = false;
                _ffmU.IsEnabled = false;
            }
            else
            {
                // Otherwise only the checked state is set from IsPreselected, and IsEnabled is
                // left as it was.
                _ffm.IsChecked = _fg.IsPreselected;
                _ffmL.IsChecked = _fg.IsPreselected;
                _ffmU.IsChecked = _fg.IsPreselected;
            }

            _ffm.VerifyCheckState();
            _ffmL.VerifyCheckState();
            _ffmU.VerifyCheckState();
        }

        public FilterInfoModel _fim;
        public FilterGroup _fg;
        public FilterGroupMatchInfo _fgmi;
        public FileFilterModel _ffm;
        public FileFilterModel _ffmL;
        public FileFilterModel _ffmU;
        /// <summary>
        /// ApplyCustomFunctionsAsync sets this flag and UpdateState reads it.
        /// </summary>
        public bool anyCustomFunctionFileMissing = false;
        public bool anyCustomFunctionFileMissingButChecked = false;
    }
