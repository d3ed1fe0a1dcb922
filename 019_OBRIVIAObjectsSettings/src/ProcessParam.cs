/*
 * Extends ObjectProperty with the process name and type ids that ProcessConfig fills from each
 * Params row; ProcessParamCollection adds no members and serves as the type of
 * ProcessConfig.Params.
 */
using System;
using OBRIVIA.Data;
using OBRIVIA.Localization;
using OBRIVIA.Utilities.General;
using OBRIVIA.Exceptions;


namespace OBRIVIA.Objects.Settings
{

    [System.Serializable()]
    public class ProcessParam : ObjectProperty
    {
        public string ProcessName { get; set; }
        public string ParamTypeId { get; set; }
        public string IOTypeId { get; set; }
        public string ProcessParamTypeId { get; set; }
    }


    [System.Serializable()]
    public class ProcessParamCollection : ObjectPropertyCollection
    {




    }


}
