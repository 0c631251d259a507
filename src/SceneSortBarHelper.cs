/*
 * Builds filter dropdowns for scene templates from the class list SceneProxy returns, and turns
 * their current captions back into class ids. Init groups child classes by parent and adds an all
 * option to each group. It then creates one dropdown per parent id in sortIdList, and InitCallback
 * fires once that is done. GetSortFilter maps each dropdown caption, through classIdOfName, to the
 * filter field at the same index. FilterChangeCallback fires on any selection change.
 */
using System.Collections.Generic;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 场景模版筛选操作栏数据辅助类
/// </summary>
public class SceneSortBarHelper
{
    public Transform SortContainer;
    public System.Action InitCallback;
    public bool Inited;
    public System.Action FilterChangeCallback;

    /// <summary>
    /// Parallel arrays: parent class ids 10, 11 and 12 pair with filter fields type1, type2 and
    /// type3 by index.
    /// </summary>
    int[] sortIdList = { 10, 11, 12 };
    string[] sortFieldList = { "type1", "type2", "type3" };

    GameObject selectorPrefab;

    /// <summary>
    /// Top-level classes (parent 0) keyed by id; they supply the dropdown labels.
    /// </summary>
    Dictionary<int, SceneClass> sortDic = new Dictionary<int, SceneClass>();
    /// <summary>
    /// Option lists per parent id, each starting with the all option.
    /// </summary>
    Dictionary<int,List<Dropdown.OptionData>> selecterListDataDic = new Dictionary<int, List<Dropdown.OptionData>>();

    /// <summary>
    /// Maps "parent_name" to class id. A child with id 15, parent 10 and name X gives "10_X" → 15,
    /// and the all option maps to 0. A repeated name under one parent keeps the later id.
    /// </summary>
    Dictionary<string, int> classIdOfName = new Dictionary<string, int>();

    MyDropDown[] selectors;

    /// <summary>
    /// Reused across calls to GetSortFilter, so callers receive the same instance each time.
    /// </summary>
    Dictionary<string, int> SortFilter = new Dictionary<string, int>();


    /// <summary>
    /// 初始化下拉框
    /// </summary>
    public void Init()
    {
        var sceneProxy = Facade.Instance.RetrieveProxy("SceneProxy") as SceneProxy;
        selectorPrefab = Resources.Load<GameObject>("Components/MyDropdown");

        // 从服务器获取分类数据并做数据处理
        sceneProxy.GetClasses((classes) =>
        {
            // With no classes, Inited stays false and InitCallback never runs.
            if (classes != null && classes.Length > 0)
            {
                Dropdown.OptionData item = null;
                List<Dropdown.OptionData> selectDataList = null;

                foreach (var cls in classes)
                {
                    if (cls.parent != 0)
                    {
                        item = new Dropdown.OptionData(cls.name);
                        classIdOfName[cls.parent + "_" + cls.name] = cls.id;

                        if (selecterListDataDic.ContainsKey(cls.parent))
                        {
                            selectDataList = selecterListDataDic[cls.parent];
                        }
                        else
                        {
                            selectDataList = new List<Dropdown.OptionData>();
                            selecterListDataDic[cls.parent] = selectDataList;

                            // 添加“全部”选项
                            selectDataList.Add(new Dropdown.OptionData(Languages.SELECTOR_LABEL_ALL));
                            classIdOfName[cls.parent + "_" + Languages.SELECTOR_LABEL_ALL] = 0;
                        }

                        selectDataList.Add(item);
                    }
                    else
                    {
                        sortDic[cls.id] = cls;
                    }
                }

                selectors = new MyDropDown[sortIdList.Length];
                //排序数据插入下拉框
                for (int i = 0; i < sortIdList.Length; i++)
                {
                    // Each id here must be both a top-level class and the parent of some child, or
                    // the dictionary lookup throws.
                    int id = sortIdList[i];
                    SceneClass sortData = sortDic[id];
                    var sortList = selecterListDataDic[id];
                    selectors[i] = AddSortItem(sortData.name, sortFieldList[i], sortList);
                }

                Inited = true;

                if (InitCallback != null)
                {
                    InitCallback();
                }
            }
        });
    }

    public Dictionary<string, int> GetSortFilter()
    {
        // Returns null until Init has built the dropdowns.
        if (!Inited)
        {
            return null;
        }

        for (int i = 0; i < sortFieldList.Length; i++)
        {
            var sortText = selectors[i].dropdown.captionText.text;
            if (sortText != null)
            {
                // The caption is the selected option text, so the key rebuilds the "parent_name"
                // form; an all or unknown caption yields 0.
                var key = (sortIdList[i] + "_" + sortText);

                if (classIdOfName.ContainsKey(key))
                {
                    SortFilter[sortFieldList[i]] = classIdOfName[key];
                }
                else // 默认关键词为空
                {
                    SortFilter[sortFieldList[i]] = 0;
                }

            }
            else
            {
                SortFilter[sortFieldList[i]] = 0;
            }

        }
        return SortFilter;
    }

    // 添加一个排序项
    MyDropDown AddSortItem(string label, string sortName, List<Dropdown.OptionData> dataList)
    {
        // The dropdown is placed under SortContainer, which must be set before the Init callback
        // runs.
        var item = GameObject.Instantiate<GameObject>(selectorPrefab, SortContainer);
        var selector = item.GetComponent<Dropdown>();

        selector.AddOptions(dataList);
        // Any selection change notifies FilterChangeCallback; the new values are read later
        // through GetSortFilter.
        selector.onValueChanged.AddListener((index) =>
        {
            Debug.Log(index);

            if (FilterChangeCallback != null)
            {
                FilterChangeCallback();
            }
        });

        var prefix = item.transform.Find("PrefixLabel").GetComponent<Text>();
        prefix.text = label + ":";

        return new MyDropDown(prefix, item.GetComponent<Dropdown>());
    }


    /// <summary>
    /// Pairs a dropdown with its prefix label.
    /// </summary>
    class MyDropDown
    {
        public Text PrefixLabel;
        public Dropdown dropdown;

        public MyDropDown(Text label, Dropdown dropdown)
        {
            this.PrefixLabel = label;
            this.dropdown = dropdown;
        }
    }

}
