/*
 * Builds the set of UI skins from one call to pNet_LoadSkins, which returns three tables named
 * skins, Css and Vars that are processed in that order. Each skin row becomes a Skin keyed by
 * SkinId; Css rows then attach LESS file entries, every skin other than the base "obrivia" is
 * merged with the base skin's files, and finally variables are attached per skin. The order
 * matters because Css and Vars rows find their skin by id, and the merge needs the base skin's
 * CssFiles already filled. Add, Remove and Contains work on the SkinId key and report any
 * exception as false instead of throwing.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using OBRIVIA.elvavelEnvironment;
using OBRIVIA.Utilities.General;
using System;
using System.Data;
using System.Linq;

namespace OBRIVIA.Environment
{
    [Serializable]
    public class Skins : ClassCollection<Skin>
    {
        /// <summary>
        /// Loading happens in the constructor; the connection settings are not kept here but handed
        /// to each Skin.
        /// </summary>
        public Skins(string ConfConnstr, eDBType ConfDBType)
        {
            _loadSkins(ConfConnstr, ConfDBType);
        }

        /// <summary>
        /// Adds a skin to the collection
        /// </summary>
        /// <param name="Skin"></param>
        /// <returns></returns>
        public new bool Add(Skin Skin)
        {
            try
            {
                // The skin is stored under its SkinId text, the same key the loader's indexer
                // lookups use.
                this.Add(Skin.SkinId.ToString(), Skin);
                return true;
            }
            catch (Exception ex)
            {
                // The loader ignores this return value, so a skin that cannot be added is skipped
                // without an error at that point.
                return false;
            }
        }


        /// <summary>
        /// Removes the selected skin from the collection
        /// </summary>
        /// <param name="Skin"></param>
        /// <returns></returns>
        public new bool Remove(Skin Skin)
        {
            try
            {
                this.Remove(Skin.SkinId.ToString());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// Returns true if the skin specified is present in the collection
        /// </summary>
        /// <param name="SkinId">Id of the Skin to validate</param>
        /// <returns>Boolean</returns>
        public bool Contains(string SkinId)
        {
            try
            {
                // Looks only at the keys, so the check is by exact SkinId string, not by Skin
                // object.
                return this.Keys.Contains(SkinId);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        
        /// <summary>
        /// Loads all the skins with their css files and variables
        /// </summary>
        private void _loadSkins(string ConfConnstr, eDBType ConfDBType)
        {
            DataSet ds = new DataSet();
            DataManager dm = new DataManager(ConfConnstr, ConfDBType,0);
            BaseCollection stmtParam = new BaseCollection();

            try
            {
                // The table names given here, in order, are the names used to read ds.Tables
                // below.
                if (dm.ExecuteStoredResult("pNet_LoadSkins", stmtParam, ref ds, "skins,Css,Vars"))
                {

                    foreach (DataRow rSkin in ds.Tables["skins"].Rows)
                    {
                        Skin skin = new Skin();
                        skin._SkinId = rSkin["SkinId"].ToString();
                        skin._Descrip = rSkin["Descrip"].ToString();
                        skin._CssOverrides = rSkin["Css"].ToString();
                        skin._ScriptOverrides = rSkin["Script"].ToString();
                        skin._ConfConnstr = ConfConnstr;
                        skin._ConfDBType = ConfDBType;
                        Add(skin);
                    }

                    foreach (DataRow rCss in ds.Tables["Css"].Rows)
                    {
                        // InBundle defaults to true; only the column check below can turn it off.
                        LessFile lf = new()
                        {
                            FileName=rCss["CssPath"].ToString(),
                            InBundle= true,
                            CssId= rCss["CssId"].ToString(),
                            SkinId= rCss["SkinId"].ToString(),
                        }; 
                        
                        // A result set without an InBundle column leaves every file marked as
                        // bundled.
                        if (rCss.Table.Columns.Contains("InBundle"))
                        {
                            lf.InBundle =Util.ConvertToBoolean(rCss["InBundle"]);
                        }
                         
                        // Css rows belonging to the base skin "obrivia" become its own CssFiles,
                        // while rows for every other skin go to CustomCssFiles and are merged
                        // further down. A row whose SkinId was not among the loaded skins makes
                        // the indexer fail, which aborts the whole load.
                        if (rCss["SkinId"].ToString() == "obrivia")
                        {
                            this[rCss["SkinId"].ToString()].CssFiles.Add(lf);
                        }
                        else                            
                        { 
                            this[rCss["SkinId"].ToString()].CustomCssFiles.Add(lf);
                        }
                    }

                    // This second pass over the skins runs only after every Css row has been
                    // assigned, so each skin's custom files and the base skin's files are
                    // complete.
                    foreach (DataRow rSkin in ds.Tables["skins"].Rows)
                    {
                        Skin s = this[rSkin["SkinId"].ToString()];
                        // The base skin keeps just its own files, and every other skin needs a
                        // skin with id "obrivia" to exist.
                        if (s.SkinId != "obrivia")
                        { //base skin files are copied to the other skins unless overridden
                            // Example: if the base has CssIds a and b and skin X has custom files
                            // b' and c, this loop gives X a then b' (b' replaces b), and the next
                            // loop adds c, giving a, b', c.
                            foreach (LessFile l in this["obrivia"].CssFiles)
                            {
                                LessFile l1 = GetLessFile(s.CustomCssFiles, l.CssId);
                                if (l1 == null)
                                {
                                    s.CssFiles.Add(l);
                                }
                                else
                                {
                                    s.CssFiles.Add(l1);
                                }
                            }

                            foreach (LessFile l in s.CustomCssFiles)
                            {
                                // Custom files already placed as overrides are skipped, so each
                                // CssId appears once in the merged list.
                                if (GetLessFile(s.CssFiles, l.CssId) == null)
                                {
                                    s.CssFiles.Add(l);
                                }
                            }
                        }
                    }

                    foreach (DataRow rVar in ds.Tables["Vars"].Rows)
                    {
                        LessVariable v = new LessVariable();
                        v.VarName= rVar["VarName"].ToString();
                        v.VarType = rVar["varType"].ToString();
                        v.VarValue = rVar["varValue"].ToString();
                        // Variables are keyed by the lower-cased VarName, so names differing only
                        // in case share one key within a skin.
                        this[rVar["SkinId"].ToString()].Variables.Add(v.VarName.ToLower(), v);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex,"Error Loading Skins.", LocalizedException.SeverityTypes.Error);
            }
            finally
            {
                ds.Dispose();
                dm.Close();
            }
        }

        /// <summary>
        /// Linear search returning the first file whose CssId matches exactly (case-sensitive), or
        /// null when none does; the merge uses it both to find overrides and to avoid duplicates.
        /// </summary>
        private LessFile GetLessFile(System.Collections.Generic.List<LessFile> l,string CssId)
        {
            foreach (LessFile lf in l)
            { 
                if (lf.CssId==CssId)
                {
                    return lf;
                }
            }
            return null;
        }
    }
}
