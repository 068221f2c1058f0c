// The maker's namespaces that files import but take nothing from (the code lives in the global namespace).
namespace QuavaVo.UI { }
namespace QuavaVo.Achievements { }
namespace QuavaVo.GameEvents { }
namespace QuavaVo.Events.Holidays { }
namespace QuavaVo.Utility { }
namespace QuavaVo.ModelData { }
namespace QuavaVo.Stats { }
namespace QuavaVo.Helper { }
namespace QuavaVo.MiniJSON { }
namespace QuavaVo.Localization.Yaml { }
