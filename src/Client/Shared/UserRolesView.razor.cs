/*
 * Blazor component with two tabs for managing user accounts and roles through the injected
 * UserRepository. On the users tab, choosing a grid row sets SelectedUser, which loads that user
 * into the edit form and copies their role Ids into selectRoleIds for the role list box. Saving
 * writes those Ids back onto the user and sends it to UserUpdate. On the roles tab, choosing a
 * role copies it into editRole and loads the users holding that role in the background. Saving or
 * deleting a role goes through the repository and then reloads the shared roles list that both
 * tabs display. Each async handler ends by requesting a re-render, because its results arrive only
 * after the triggering event has returned.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;


using System;
using System.Collections.Generic;

using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using shared;
using templates;

using DevExpress.Blazor;

namespace manager.client.Shared;

/// <summary>
/// Builds its UI by hand in BuildRenderTree instead of with markup. The sequence numbers passed to
/// each builder call must stay fixed per call site, because the renderer diffs successive renders
/// by those numbers. Renumbering or reordering them can make the renderer rebuild or mismatch
/// existing components.
/// </summary>
public class UserRolesView : ComponentBase
{
  /// <summary>
  /// Ids of the roles checked in the user form's list box. userSelected fills it from the loaded
  /// user, and saveUser copies it onto edit.Roles before updating.
  /// </summary>
  IEnumerable<string> selectRoleIds;

  /// <summary>
  /// Loaded in OnInitializedAsync and reloaded after every role save or delete. It feeds both the
  /// roles grid and the role list box in the user form, so a reload refreshes both tabs.
  /// </summary>
  List<Role> roles;
  /// <summary>
  /// Users belonging to the selected role. It stays null until selectRole's background fetch
  /// completes, and the right-hand grid on the roles tab shows it.
  /// </summary>
  List<User> roleUsers;

  /// <summary>
  /// Filled by the reference capture in BuildRenderTree once the roles grid has rendered, so it is
  /// null during the first render.
  /// </summary>
  DxDataGrid<Role> gridRoles;

  /// <summary>
  /// Typed as object because it is handed straight to the grid's Data parameter, whatever
  /// UsersQuery returns.
  /// </summary>
  object users;

  /// <summary>
  /// Starts as an empty User so the form bindings, which read edit's properties directly, have an
  /// instance before any row is chosen.
  /// </summary>
  User? edit = new();
  /// <summary>
  /// Starts as an empty Role for the same reason: the role name box reads editRole.Name on the
  /// first render.
  /// </summary>
  Role? editRole = new();

  public UserRolesView()
  {
  }

  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
    __builder.OpenComponent<DevExpress.Blazor.DxTabs>(0);
    // Tab switches are routed to tabChanged through an EventCallback, which also makes the
    // component re-render after the handler runs.
    __builder.AddComponentParameter(1, "ActiveTabIndexChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, new System.Action<int>(tabChanged)));
    __builder.AddComponentParameter(2, "CssClass", "mt-3");
    __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) =>
    {
      __builder2.OpenComponent<DevExpress.Blazor.DxTabPage>(4);
      __builder2.AddComponentParameter(5, "Text", "Пользователи");
      __builder2.AddAttribute(6, "ChildContent", (RenderFragment)((__builder3) =>
      {
        __builder3.OpenElement(7, "div");
        __builder3.AddAttribute(8, "class", "row mt-3");
        __builder3.OpenElement(9, "div");
        __builder3.AddAttribute(10, "class", "col-6");
        __builder3.OpenComponent<DevExpress.Blazor.DxGrid>(11);
        __builder3.AddComponentParameter(12, "CssClass", "");
        // The users grid binds to whatever UsersQuery produced. KeyFieldName "Id" lets the grid
        // identify rows for single selection.
        __builder3.AddComponentParameter(13, "Data", users);
        __builder3.AddComponentParameter(14, "SelectionMode", DevExpress.Blazor.GridSelectionMode.Single        );
        __builder3.AddComponentParameter(15, "KeyFieldName", "Id");
        __builder3.AddComponentParameter(16, "AllowSort", true);
        __builder3.AddComponentParameter(17, "ShowFilterRow", true);
        __builder3.AddComponentParameter(18, "AllowSelectRowByClick", true);
        __builder3.AddComponentParameter(19, "SelectedDataItem", SelectedUser);
              // Two-way selection: the grid pushes the clicked row into the SelectedUser setter,
              // and that setter starts loading the full user record.
              __builder3.AddComponentParameter(20, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, __value => SelectedUser = __value));
              __builder3.AddAttribute(21, "Columns", (RenderFragment)((__builder4) =>
          {
            __builder4.OpenComponent<DevExpress.Blazor.DxGridDataColumn>(22);
            __builder4.AddComponentParameter(23, "FieldName", "UserName");
            __builder4.AddComponentParameter(24, "Caption", "UserName");
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(25, "\n                        ");
            __builder4.OpenComponent<DevExpress.Blazor.DxGridDataColumn>(26);
            __builder4.AddComponentParameter(27, "FieldName", "Email");
            __builder4.AddComponentParameter(28, "Caption", "Email");
            __builder4.CloseComponent();
          }
          ));
        __builder3.CloseComponent();
        __builder3.CloseElement();
        __builder3.AddMarkupContent(29, "\n            ");
        __builder3.OpenElement(30, "div");
        __builder3.AddAttribute(31, "class", "col-6 pl-0");
        __builder3.OpenElement(32, "div");
        __builder3.AddAttribute(33, "class", "card");
        __builder3.OpenElement(34, "div");
        __builder3.AddAttribute(35, "class", "card-body");
        __builder3.OpenComponent<DevExpress.Blazor.DxFormLayout>(36);
        // The form layout is given edit, but each item below binds its editor to edit's properties
        // itself, through value, change callback and expression.
        __builder3.AddComponentParameter(37, "Data", edit);
        __builder3.AddAttribute(38, "ChildContent", (RenderFragment)((__builder4) =>
        {
          __builder4.OpenComponent<DevExpress.Blazor.DxFormLayoutItem>(39);
          __builder4.AddComponentParameter(40, "Caption", "UserName");
          __builder4.AddComponentParameter(41, "ColSpanMd", 12);
          // The context argument supplied by the layout item goes unused; the editor reads edit
          // through the component field instead.
          __builder4.AddAttribute(42, "ChildContent", (RenderFragment<object>)((context) => (__builder5) =>
          {
            __builder5.OpenComponent<DevExpress.Blazor.DxTextBox>(43);
            __builder5.AddComponentParameter(44, "Text", edit.UserName);
                  __builder5.AddComponentParameter(45, "TextChanged", EventCallback.Factory.Create<string>(this, __value => edit.UserName = __value));
                  // The expression identifies which model property the editor is bound to, for the
                  // form's field tracking.
                  __builder5.AddComponentParameter(46, "TextExpression", (Expression<Func<string>>)(() => edit.UserName));
                  __builder5.CloseComponent();
          }
          ));
          __builder4.CloseComponent();
          __builder4.AddMarkupContent(47, "\n                            ");
          __builder4.OpenComponent<DevExpress.Blazor.DxFormLayoutItem>(48);
          __builder4.AddComponentParameter(49, "Caption", "Email");
          __builder4.AddComponentParameter(50, "ColSpanMd", 12);
          __builder4.AddAttribute(51, "ChildContent", (RenderFragment<object>)((context) => (__builder5) =>
          {
            __builder5.OpenElement(52, "div");
            __builder5.AddAttribute(53, "class", "row no-gutters");
            __builder5.OpenComponent<DevExpress.Blazor.DxTextBox>(54);
            __builder5.AddComponentParameter(55, "CssClass", "col");
            __builder5.AddComponentParameter(56, "Text", edit.Email);
                    __builder5.AddComponentParameter(57, "TextChanged", EventCallback.Factory.Create<string>(this, __value => edit.Email = __value));
                    __builder5.AddComponentParameter(58, "TextExpression", (Expression<Func<string>>)(() => edit.Email));
                    __builder5.CloseComponent();
            __builder5.AddMarkupContent(59, "\n                                    ");
            __builder5.OpenComponent<DevExpress.Blazor.DxCheckBox<bool>>(60);
            __builder5.AddComponentParameter(61, "CssClass", "p-1 pl-2");
            __builder5.AddComponentParameter(62, "Checked", edit.EmailConfirmed);
            __builder5.AddComponentParameter(63, "CheckedChanged", EventCallback.Factory.Create<bool>(this, __value => edit.EmailConfirmed = __value));
            __builder5.AddComponentParameter(64, "CheckedExpression", (Expression<Func<bool>>)(() => edit.EmailConfirmed));
            __builder5.CloseComponent();
            __builder5.CloseElement();
          }
          ));
          __builder4.CloseComponent();
          __builder4.AddMarkupContent(65, "\n                            ");
          __builder4.OpenComponent<DevExpress.Blazor.DxFormLayoutItem>(66);
          __builder4.AddComponentParameter(67, "Caption", "PhoneNumber");
          __builder4.AddComponentParameter(68, "ColSpanMd", 12);
          __builder4.AddAttribute(69, "ChildContent", (RenderFragment<object>)((context) => (__builder5) =>
          {
            __builder5.OpenElement(70, "div");
            __builder5.AddAttribute(71, "class", "row no-gutters");
            __builder5.OpenComponent<DevExpress.Blazor.DxTextBox>(72);
            __builder5.AddComponentParameter(73, "CssClass", "col");
            __builder5.AddComponentParameter(74, "Text", edit.PhoneNumber);
                    __builder5.AddComponentParameter(75, "TextChanged", EventCallback.Factory.Create<string>(this, __value => edit.PhoneNumber = __value));
                    __builder5.AddComponentParameter(76, "TextExpression", (Expression<Func<string>>)(() => edit.PhoneNumber));
                    __builder5.CloseComponent();
            __builder5.AddMarkupContent(77, "\n                                    ");
            __builder5.OpenComponent<DevExpress.Blazor.DxCheckBox<bool>>(78);
            __builder5.AddComponentParameter(79, "CssClass", "p-1 pl-2");
            __builder5.AddComponentParameter(80, "Checked", edit.PhoneNumberConfirmed);
            __builder5.AddComponentParameter(81, "CheckedChanged", EventCallback.Factory.Create<bool>(this, __value => edit.PhoneNumberConfirmed = __value));
            __builder5.AddComponentParameter(82, "CheckedExpression", (Expression<Func<bool>>)(() => edit.PhoneNumberConfirmed));
            __builder5.CloseComponent();
            __builder5.CloseElement();
          }
          ));
          __builder4.CloseComponent();
          __builder4.AddMarkupContent(83, "\n                            ");
          __builder4.OpenComponent<DevExpress.Blazor.DxFormLayoutItem>(84);
          __builder4.AddComponentParameter(85, "Caption", "Lockout End");
          __builder4.AddComponentParameter(86, "ColSpanMd", 12);
          __builder4.AddAttribute(87, "ChildContent", (RenderFragment<object>)((context) => (__builder5) =>
          {
            __builder5.OpenElement(88, "div");
            __builder5.AddAttribute(89, "class", "row no-gutters");
            __builder5.OpenComponent<DevExpress.Blazor.DxDateEdit<Nullable<DateTime>>>(90);
            __builder5.AddComponentParameter(91, "CssClass", "col");
            // The pattern puts the time of day first and the date after it, both when displaying
            // and when typing.
            __builder5.AddComponentParameter(92, "DisplayFormat", "HH:mm:ss yyyy-MM-dd");
            __builder5.AddComponentParameter(93, "EditFormat", "HH:mm:ss yyyy-MM-dd");
            // The date editor binds to the lockoutEnd property instead of edit.LockoutEnd
            // directly, because the editor works with DateTime? while the user holds a
            // DateTimeOffset.
            __builder5.AddComponentParameter(94, "Date", lockoutEnd);
            __builder5.AddComponentParameter(95, "DateChanged", EventCallback.Factory.Create<Nullable<DateTime>>(this, __value => lockoutEnd = __value));
            __builder5.AddComponentParameter(96, "DateExpression", (Expression<Func<Nullable<DateTime>>>)(() => lockoutEnd));
            __builder5.CloseComponent();
                    __builder5.AddMarkupContent(97, "\n                                    ");
                    __builder5.OpenComponent<DevExpress.Blazor.DxCheckBox<bool>>(98);
                    __builder5.AddComponentParameter(99, "CssClass", "p-1 pl-2");
                    __builder5.AddComponentParameter(100, "Checked", edit.LockoutEnabled);
                    __builder5.AddComponentParameter(101, "CheckedChanged", EventCallback.Factory.Create<bool>(this, __value => edit.LockoutEnabled = __value));
                    __builder5.AddComponentParameter(102, "CheckedExpression", (Expression<Func<bool>>)(() => edit.LockoutEnabled));
                    __builder5.CloseComponent();
                    __builder5.CloseElement();
          }
          ));
          __builder4.CloseComponent();
          __builder4.AddMarkupContent(103, "\n                            ");
          __builder4.OpenComponent<DevExpress.Blazor.DxFormLayoutItem>(104);
          __builder4.AddComponentParameter(105, "Caption", "Two Factor Enabled");
          __builder4.AddComponentParameter(106, "ColSpanMd", 6);
          __builder4.AddAttribute(107, "ChildContent", (RenderFragment<object>)((context) => (__builder5) =>
          {
            __builder5.OpenComponent<DevExpress.Blazor.DxCheckBox<bool>>(108);
            __builder5.AddComponentParameter(109, "Checked", edit.TwoFactorEnabled);
            __builder5.AddComponentParameter(110, "CheckedChanged", EventCallback.Factory.Create<bool>(this, __value => edit.TwoFactorEnabled = __value));
            __builder5.AddComponentParameter(111, "CheckedExpression", (Expression<Func<bool>>)(() => edit.TwoFactorEnabled));
            __builder5.CloseComponent();
          }
          ));
          __builder4.CloseComponent();
          __builder4.AddMarkupContent(112, "\n                            ");
          __builder4.OpenComponent<DevExpress.Blazor.DxFormLayoutItem>(113);
          __builder4.AddComponentParameter(114, "Caption", "Access Failed Count");
          __builder4.AddComponentParameter(115, "ColSpanMd", 6);
          __builder4.AddAttribute(116, "ChildContent", (RenderFragment<object>)((context) => (__builder5) =>
          {
            __builder5.OpenComponent<DevExpress.Blazor.DxSpinEdit<int>>(117);
            // The count is displayed but not editable here. A ValueChanged callback is still
            // supplied so the binding stays two-way in form.
            __builder5.AddComponentParameter(118, "ReadOnly", true);
            __builder5.AddComponentParameter(119, "Value", edit.AccessFailedCount);
            __builder5.AddComponentParameter(120, "ValueChanged", EventCallback.Factory.Create<int>(this, __value => edit.AccessFailedCount = __value));
            __builder5.AddComponentParameter(121, "ValueExpression", (Expression<Func<int>>)(() => edit.AccessFailedCount));
            __builder5.CloseComponent();
          }
          ));
          __builder4.CloseComponent();
          __builder4.AddMarkupContent(122, "\n                            ");
          __builder4.OpenComponent<DevExpress.Blazor.DxFormLayoutItem>(123);
          __builder4.AddComponentParameter(124, "Caption", "Roles");
          __builder4.AddComponentParameter(125, "ColSpanMd", 6);
          __builder4.AddAttribute(126, "ChildContent", (RenderFragment<object>)((context) => (__builder5) =>
          {
            // The role list box shows role names and reports role Ids as its values. Whatever it
            // selects lands in selectRoleIds, which saveUser copies onto the user.
            __builder5.OpenComponent<DevExpress.Blazor.DxListBox<Role, string>>(127);
            __builder5.AddComponentParameter(128, "Data", roles);
            __builder5.AddComponentParameter(129, "TextFieldName", "Name");
            __builder5.AddComponentParameter(130, "SelectionMode", DevExpress.Blazor.ListBoxSelectionMode.Single);
            __builder5.AddComponentParameter(131, "ValueFieldName", "Id");
            __builder5.AddComponentParameter(132, "ShowCheckboxes", true);
            __builder5.AddComponentParameter(133, "Values", selectRoleIds);
            __builder5.AddComponentParameter(134, "ValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, __value => selectRoleIds = __value));
            __builder5.AddComponentParameter(135, "ValuesExpression", (Expression<Func<IEnumerable<string>>>)(() => selectRoleIds));
            __builder5.CloseComponent();
          }
          ));
          __builder4.CloseComponent();
          __builder4.AddMarkupContent(136, "\n                            ");
          __builder4.OpenComponent<DevExpress.Blazor.DxFormLayoutItem>(137);
          __builder4.AddComponentParameter(138, "CssClass", "mt-4");
          __builder4.AddComponentParameter(139, "ColSpanMd", 12);
          __builder4.AddAttribute(140, "ChildContent", (RenderFragment<object>)((context) => (__builder5) =>
          {
            __builder5.OpenComponent<DevExpress.Blazor.DxButton>(141);
            __builder5.AddComponentParameter(142, "CssClass", "px-2");
            __builder5.AddComponentParameter(143, "Text", "Сохранить");
            __builder5.AddComponentParameter(144, "RenderStyle", DevExpress.Blazor.ButtonRenderStyle.Primary);
                    // The async lambda awaits saveUser, so the EventCallback re-renders only after
                    // the update has returned.
                    __builder5.AddComponentParameter(145, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => {
                      await saveUser();
                      }));
                    __builder5.CloseComponent();
                    __builder5.AddMarkupContent(146, "\n                                ");
                    __builder5.OpenComponent<DevExpress.Blazor.DxButton>(147);
                    __builder5.AddComponentParameter(148, "CssClass", "px-2");
                    __builder5.AddComponentParameter(149, "Text", "Отмена");
                    __builder5.AddComponentParameter(150, "RenderStyle", DevExpress.Blazor.ButtonRenderStyle.Secondary);
                    __builder5.AddComponentParameter(151, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => {
                      // Cancel reloads the selected user from the repository, discarding unsaved
                      // edits and unsaved role checks.
                      await userEditCancel();
                      }));
            __builder5.AddComponentParameter(152, "RenderStyleMode", DevExpress.Blazor.ButtonRenderStyleMode.Outline);
            __builder5.CloseComponent();
          }
          ));
          __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        __builder3.CloseElement();
        __builder3.CloseElement();
        __builder3.CloseElement();
        __builder3.CloseElement();
      }
      ));
      __builder2.CloseComponent();
      __builder2.AddMarkupContent(153, "\n    ");
      __builder2.OpenComponent<DevExpress.Blazor.DxTabPage>(154);
      __builder2.AddComponentParameter(155, "Text", "Роли");
      __builder2.AddAttribute(156, "ChildContent", (RenderFragment)((__builder3) =>
      {
        __builder3.OpenElement(157, "div");
        __builder3.AddAttribute(158, "class", "row mt-3");
        // The roles grid uses DxDataGrid, whose selection callback is a plain Action rather than
        // an EventCallback.
        __builder3.OpenComponent<DevExpress.Blazor.DxDataGrid<Role>>(159);
        __builder3.AddComponentParameter(160, "PageSize", 0);
        __builder3.AddComponentParameter(161, "CssClass", "col-md-4");
        __builder3.AddComponentParameter(162, "Data", roles);
        __builder3.AddComponentParameter(163, "KeyFieldName", "Id");
        __builder3.AddComponentParameter(164, "SingleSelectedDataRow", SelectedRole);
        // A plain Action does not trigger a re-render on its own. The SelectedRole setter
        // therefore calls StateHasChanged itself.
        __builder3.AddComponentParameter(165, "SingleSelectedDataRowChanged", (Action<Role>)((Role __value) => SelectedRole = __value));
        __builder3.AddAttribute(166, "ChildContent", (RenderFragment)((__builder4) =>
        {
          __builder4.OpenComponent<DevExpress.Blazor.DxDataGridColumn>(167);
          __builder4.AddComponentParameter(168, "Field", "Name");
          __builder4.AddComponentParameter(169, "Caption", "Name");
          __builder4.CloseComponent();
        }
        ));
        // Stores the grid instance in gridRoles after it has rendered.
        __builder3.AddComponentReferenceCapture(170, __value => gridRoles = (DevExpress.Blazor.DxDataGrid<Role>)__value);
        __builder3.CloseComponent();
        __builder3.AddMarkupContent(171, "\n            ");
        __builder3.OpenElement(172, "div");
        __builder3.AddAttribute(173, "class", "col-4 pl-0");

        __builder3.OpenElement(174, "div");
        __builder3.AddAttribute(175, "class", "card");
        __builder3.OpenElement(176, "div");
        __builder3.AddAttribute(177, "class", "card-body");
        __builder3.OpenComponent<DevExpress.Blazor.DxFormLayout>(178);
        // The role form edits editRole, a copy made in selectRole, so typing here leaves the Role
        // object shown in the grid unchanged until a save reloads roles.
        __builder3.AddComponentParameter(179, "Data", editRole);
        __builder3.AddAttribute(180, "ChildContent", (RenderFragment)((__builder4) =>
        {
          __builder4.OpenComponent<DevExpress.Blazor.DxFormLayoutItem>(181);
          __builder4.AddComponentParameter(182, "Caption", "Название");
          __builder4.AddComponentParameter(183, "ColSpanMd", 12);
          __builder4.AddAttribute(184, "ChildContent", (RenderFragment<object>)((context) => (__builder5) =>
          {
            __builder5.OpenComponent<DevExpress.Blazor.DxTextBox>(185);
            __builder5.AddComponentParameter(186, "Text", editRole.Name);
                    __builder5.AddComponentParameter(187, "TextChanged", EventCallback.Factory.Create<string>(this, __value => editRole.Name = __value));
                    __builder5.AddComponentParameter(188, "TextExpression", (Expression<Func<string>>)(() => editRole.Name));
                    __builder5.CloseComponent();
          }
          ));
          __builder4.CloseComponent();
          __builder4.AddMarkupContent(189, "\n                            ");
          __builder4.OpenComponent<DevExpress.Blazor.DxFormLayoutItem>(190);
          __builder4.AddComponentParameter(191, "CssClass", "mt-4");
          __builder4.AddComponentParameter(192, "ColSpanMd", 12);
          __builder4.AddAttribute(193, "ChildContent", (RenderFragment<object>)((context) => (__builder5) =>
          {
            __builder5.OpenComponent<DevExpress.Blazor.DxButton>(194);
            __builder5.AddComponentParameter(195, "CssClass", "px-2");
            __builder5.AddComponentParameter(196, "Text", "Сохранить");
            __builder5.AddComponentParameter(197, "RenderStyle", DevExpress.Blazor.ButtonRenderStyle.Primary);
                    __builder5.AddComponentParameter(198, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => {
                      await roleSave();
                      }));
                    __builder5.CloseComponent();
                    __builder5.AddMarkupContent(199, "\n                                ");
                    __builder5.OpenComponent<DevExpress.Blazor.DxButton>(200);
                    __builder5.AddComponentParameter(201, "CssClass", "px-2");
                    __builder5.AddComponentParameter(202, "Text", "Отмена");
                    __builder5.AddComponentParameter(203, "RenderStyle", DevExpress.Blazor.ButtonRenderStyle.Secondary);
                    __builder5.AddComponentParameter(204, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => {
                      await roleCancel();
                      }));
                    __builder5.AddComponentParameter(205, "RenderStyleMode", DevExpress.Blazor.ButtonRenderStyleMode.Outline);
                    __builder5.CloseComponent();
                    __builder5.AddMarkupContent(206, "\n                                ");
                    __builder5.OpenComponent<DevExpress.Blazor.DxButton>(207);
                    __builder5.AddComponentParameter(208, "CssClass", "px-2");
                    __builder5.AddComponentParameter(209, "Text", "Создать");
                    __builder5.AddComponentParameter(210, "RenderStyle", DevExpress.Blazor.ButtonRenderStyle.Success);
                    // roleCreate is synchronous and passed as a method group; the EventCallback
                    // still re-renders afterwards, so the cleared form appears.
                    __builder5.AddComponentParameter(211, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, roleCreate));
            __builder5.CloseComponent();
          }
          ));
          __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        __builder3.CloseElement();
        __builder3.CloseElement();
        __builder3.CloseElement();
        __builder3.AddMarkupContent(212, "\n            ");
        __builder3.OpenElement(213, "div");
        __builder3.AddAttribute(214, "class", "col-4 pl-0");
        __builder3.OpenComponent<DevExpress.Blazor.DxGrid>(215);
        // roleUsers may still be null, or still hold the previous role's users, until selectRole's
        // background fetch finishes and re-renders.
        __builder3.AddComponentParameter(216, "Data", roleUsers);
        __builder3.AddComponentParameter(217, "CssClass", "");
        __builder3.AddComponentParameter(218, "AllowSort", true);
        __builder3.AddComponentParameter(219, "ShowFilterRow", true);
        __builder3.AddAttribute(220, "Columns", (RenderFragment)((__builder4) =>
        {
          __builder4.OpenComponent<DevExpress.Blazor.DxGridDataColumn>(221);
          __builder4.AddComponentParameter(222, "FieldName", "UserName");
          __builder4.AddComponentParameter(223, "Caption", "UserName");
          __builder4.CloseComponent();
          __builder4.AddMarkupContent(224, "\n                        ");
          __builder4.OpenComponent<DevExpress.Blazor.DxGridDataColumn>(225);
          __builder4.AddComponentParameter(226, "FieldName", "Email");
          __builder4.AddComponentParameter(227, "Caption", "Email");
          __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        __builder3.CloseElement();
        __builder3.CloseElement();
      }
      ));
      __builder2.CloseComponent();
    }
    ));
    __builder.CloseComponent();
  }

  /// <summary>
  /// Adapts edit.LockoutEnd (DateTimeOffset?) to the DateTime? the date editor needs. The getter
  /// returns null when edit or LockoutEnd is null. Otherwise it returns the clock time with the
  /// offset dropped: 10:00 at +03:00 comes back as 10:00.
  /// </summary>
  Nullable<DateTime> lockoutEnd
  {
    get => edit?.LockoutEnd == null ? null : edit.LockoutEnd.Value.DateTime;
    set
    {
      if (edit == null)
        return;
      if (value != null)
        edit.LockoutEnd = new DateTimeOffset(value.Value);
      else
        edit.LockoutEnd = null;
    }
  }

  /// <summary>
  /// The user last chosen in the grid. userEditCancel reloads from it, so it is the fallback when
  /// edits are discarded.
  /// </summary>
  User? selectedUser = new();

  /// <summary>
  /// Every data operation in this component goes through this repository.
  /// </summary>
  [Inject]
  UserRepository urepo { get; set; }

  [Inject]
  IManagerRepository repo { get; set; }

  /// <summary>
  /// Typed object to match the grid's SelectedDataItem. The `as` cast yields null for anything that
  /// is not a User. The setter cannot await, so the userSelected task runs on; the form fills in
  /// when userSelected re-renders.
  /// </summary>
  private object? SelectedUser
  {
    get => selectedUser;
    set
    {
      selectedUser = value as User;
      userSelected(selectedUser);
    }
  }
  Role selectedRole = new();
  /// <summary>
  /// Setting a role both rebuilds editRole and starts the background load of its users, then
  /// re-renders. The grid's plain Action callback would not re-render otherwise.
  /// </summary>
  private Role SelectedRole
  {
    get => selectedRole;
    set
    {
      selectedRole = value;
      selectRole(selectedRole);
      StateHasChanged();
    }
  }

  /// <summary>
  /// users is assigned before the roles are awaited, so the users grid already has its data when
  /// the first render happens during the await. tabChanged(0) runs for the initially active first
  /// tab.
  /// </summary>
  protected override async Task OnInitializedAsync()
  {
    await base.OnInitializedAsync();
    users = urepo.UsersQuery();
    roles = await urepo.Roles();
    tabChanged(0);
  }

  /// <summary>
  /// Copies Id, Name and NormalizedName into a new Role, so form edits touch only the copy. Saving
  /// then replaces editRole with the repository's result and reloads roles.
  /// </summary>
  void selectRole(Role selected)
  {
    editRole = new Role
    {
      Id = selected.Id,
      Name = selected.Name,
      NormalizedName = selected.NormalizedName
    };

    // The users of the role are fetched on a separate task that nobody awaits. Once they arrive,
    // InvokeAsync runs StateHasChanged on the renderer's dispatcher, which is required when
    // calling it from a thread-pool thread. If the user selects roles quickly, whichever fetch
    // finishes last decides what the grid shows.
    _ = Task.Run(async () =>
    {
      roleUsers = await urepo.RoleUsers(selected.Id);
      await InvokeAsync(StateHasChanged);
    });
  }

  void tabChanged(int args)
  {
  }

  /// <summary>
  /// The checked role Ids go onto edit before the update, so the role assignment travels in the
  /// same call as the field changes. On success the returned user replaces edit and selectRoleIds
  /// is rebuilt from it. On failure edit keeps the unsaved values on screen.
  /// </summary>
  async Task saveUser()
  {
    edit.Roles = selectRoleIds.ToList();
    var result = await urepo.UserUpdate(edit);
    if (result.Success)
    {
      edit = result.Value;
      selectRoleIds = edit.Roles.ToArray();
    }
    await InvokeAsync(StateHasChanged);
  }
  /// <summary>
  /// Discarding edits reloads the stored record via userSelected rather than restoring a local
  /// copy.
  /// </summary>
  async Task userEditCancel()
  {
    await userSelected(selectedUser);
  }

  /// <summary>
  /// Only line.Id is used: the full record is fetched by Id, and its Roles seed the list box
  /// checks. The re-render goes through InvokeAsync because the SelectedUser setter starts this
  /// task without awaiting it.
  /// </summary>
  async Task userSelected(User line)
  {
    edit = await urepo.User(line.Id);
    selectRoleIds = edit.Roles.ToArray();
    await InvokeAsync(StateHasChanged);
  }

  /// <summary>
  /// Copies the editable account fields from source to dest and recomputes the normalized name and
  /// email with ToUpper, so "admin" becomes "ADMIN". Id and Roles are not copied. ToUpper follows
  /// the current culture.
  /// </summary>
  void cloneUser(User source, User dest)
  {
    dest.UserName = source.UserName;
    dest.NormalizedUserName = source.UserName.ToUpper();
    dest.Email = source.Email;
    dest.NormalizedEmail = source.Email.ToUpper();
    dest.EmailConfirmed = source.EmailConfirmed;
    dest.PhoneNumber = source.PhoneNumber;
    dest.PhoneNumberConfirmed = source.PhoneNumberConfirmed;
    dest.TwoFactorEnabled = source.TwoFactorEnabled;
    dest.LockoutEnd = source.LockoutEnd;
    dest.LockoutEnabled = source.LockoutEnabled;
    dest.AccessFailedCount = source.AccessFailedCount;
  }

  /// <summary>
  /// Replaces editRole with a blank Role, so the next roleSave sends a role with default Id and
  /// empty fields.
  /// </summary>
  void roleCreate()
  {
    editRole = new();
  }

  /// <summary>
  /// Roles are reloaded whether or not the update succeeded, so the grid and the user form's list
  /// box match the repository. Only a success replaces editRole with the returned role.
  /// </summary>
  async Task roleSave()
  {
    var result = await urepo.RoleUpdate(editRole);
    if (result.Success)
    {
      editRole = result.Value;
    }
    roles = await urepo.Roles();
    await InvokeAsync(StateHasChanged);
  }

  async Task roleCancel()
  {
    // A selectedRole with no NormalizedName counts as "nothing saved is selected". That includes
    // the initial new Role(), so cancel clears the form. Otherwise it recopies the selected role
    // and refetches its users.
    if (string.IsNullOrWhiteSpace(selectedRole.NormalizedName))
      roleCreate();
    else
      selectRole(selectedRole);
    await InvokeAsync(StateHasChanged);
  }

  /// <summary>
  /// Deletes the role whose Id is in editRole, then reloads the role list that both tabs share.
  /// </summary>
  async Task roleDelete()
  {
    await urepo.RoleDelete(editRole.Id);
    roles = await urepo.Roles();
    await InvokeAsync(StateHasChanged);
  }
}
