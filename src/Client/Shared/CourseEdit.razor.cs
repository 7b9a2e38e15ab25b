/*
 * Edits one exchange direction (a Course) by building its form by hand with RenderTreeBuilder
 * rather than markup. The course being edited lives on the cascading ICoursePage as Advance. The
 * page's computed Calc supplies the starting copy and the read-only reference values shown next to
 * each input. OnParametersSet must run before anything renders, because it clones Calc.Course into
 * Advance and sets the input step precision. The form then shows either the manual fields
 * (Course.Actual sums and factor) or the automatic settings. Save sends the course to the
 * repository, puts the returned course back into Advance, and reports any error through answer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using templates;

namespace manager.client.Shared;


public class CourseEdit : ComponentBase
{
	/// <summary>
	/// Used for the serialize/deserialize clones, for saving in CourseSet and for switching
	/// competitor reading in OutCourseChangeState.
	/// </summary>
	[Inject]
	IManagerRepository repository { get; set; }
	/// <summary>
	/// Read only by orderAfter, which looks up neighbouring courses by SortOrder.
	/// </summary>
	[Inject]
	LocalStorage storage { get; set; }
	/// <summary>
	/// Invoked by the "В список" button through cancel.
	/// </summary>
	[Parameter]
	public System.Action OnCancel { get; set; }
	/// <summary>
	/// Invoked only after CourseSet returns Code 0 and Course has been replaced with the server's
	/// value.
	/// </summary>
	[Parameter]
	public System.Action OnChange { get; set; }

	/// <summary>
	/// Course is stored on the page as Advance rather than in this component, so the page and this
	/// form share one object; assigning Course replaces page.Advance.
	/// </summary>
	[CascadingParameter]
	private ICoursePage page { get; set; }
	private Course Course { get => page.Advance; set => page.Advance = value; }
	/// <summary>
	/// Gives the computed state that the form shows beside each editable field for comparison. Most
	/// render paths use it without a null check.
	/// </summary>
	private CourseCalc Calc => page.Calc;
	/// <summary>
	/// Setting either base side zeros the other, so at most one side stays non-zero after an edit.
	/// For example, entering BaseSource = 100 sets BaseDest to 0.
	/// </summary>
	private decimal BaseSource { get => Course?.BaseSource ?? decimal.Zero; set { if (Course != null) { Course.BaseSource = value; Course.BaseDest = 0; } } }
	private decimal BaseDest { get => Course?.BaseDest ?? decimal.Zero; set { if (Course != null) { Course.BaseDest = value; Course.BaseSource = 0; } } }
	/// <summary>
	/// Computed as BaseDest / MaxCourse, rounded to the From currency's decimals; it returns 0
	/// whenever a divisor or BaseDest is 0. Example: BaseDest 1000, MaxCourse 50 gives 20. The
	/// setter inverts this as MaxCourse = BaseDest / value and ignores 0.
	/// </summary>
	private decimal MinSource { get => Course == null || Course.MaxCourse == 0 || Course.BaseDest == 0 ? 0 : System.Math.Round(BaseDest / Course.MaxCourse, Course.From.RoundDecimal); set { if (Course != null && value != 0) { Course.MaxCourse = BaseDest / value; } } }
	/// <summary>
	/// Uses MinCourse, because a smaller course needs a larger source for the same BaseDest.
	/// Example: BaseDest 1000, MinCourse 40 gives 25.
	/// </summary>
	private decimal MaxSource { get => Course == null || Course.MinCourse == 0 || Course.BaseDest == 0 ? 0 : System.Math.Round(BaseDest / Course.MinCourse, Course.From.RoundDecimal); set { if (Course != null && value != 0) { Course.MinCourse = BaseDest / value; } } }
	/// <summary>
	/// Computed as BaseSource * MinCourse, rounded to the To currency's decimals. Example:
	/// BaseSource 2, MinCourse 1.5 gives 3. The setter gets MinCourse = value / BaseSource and does
	/// nothing while BaseSource is 0.
	/// </summary>
	private decimal MinDest { get => Course == null || Course.MinCourse == 0 || BaseSource == 0 ? 0 : System.Math.Round(BaseSource * Course.MinCourse, Course.To.RoundDecimal); set { if (Course != null && BaseSource != 0) { Course.MinCourse = value / BaseSource; } } }
	/// <summary>
	/// Same shape as MinDest but on MaxCourse; the setter also writes the entered value and the
	/// resulting MaxCourse to the console.
	/// </summary>
	private decimal MaxDest { get => Course == null || Course.MaxCourse == 0 || BaseSource == 0 ? 0 : System.Math.Round(BaseSource * Course.MaxCourse, Course.To.RoundDecimal); set { if (Course != null && BaseSource != 0) { Course.MaxCourse = value / BaseSource; System.Console.WriteLine(value.ToString() + " " + Course.MaxCourse.ToString()); } } }

	/// <summary>
	/// Holds the larger of the two currencies' decimal counts, set in OnParametersSet. It gives the
	/// step 10^-FactorRound for the course and default-step inputs; From 2 and To 8 decimals give a
	/// step of 0.00000001.
	/// </summary>
	private byte FactorRound { get; set; }

	/// <summary>
	/// Each manual setter writes the entered figure into its *Calc field, then Actual.Calc()
	/// recomputes the linked values. StateHasChanged re-renders so the other two inputs show the
	/// recomputed SumFrom/SumTo/Factor. These getters dereference Course.Actual directly, which
	/// ManualClick fills when entering manual mode.
	/// </summary>
	private decimal ManualFrom { get => Course.Actual.SumFrom; set { Course.Actual.SumFromCalc = value; Course.Actual.Calc(); StateHasChanged(); } }
	private decimal ManualTo { get => Course.Actual.SumTo; set { Course.Actual.SumToCalc = value; Course.Actual.Calc(); StateHasChanged(); } }
	private decimal ManualFactor { get => Course.Actual.Factor; set { Course.Actual.FactorCalc = value; Course.Actual.Calc(); StateHasChanged(); } }

	/// <summary>
	/// Profits are stored as fractions and edited as percentages rounded to 2 places: a stored
	/// 0.0125 shows as 1.25, and entering 1.5 stores 0.015.
	/// </summary>
	private decimal MinProfitPercept { get => System.Math.Round((Course.MinProfit) * 100, 2); set { Course.MinProfit = value / 100; } }
	private decimal MinProfitReverse { get => System.Math.Round(Course.MinProfitDirReverse * 100, 2); set { Course.MinProfitDirReverse = value / 100; } }
	private decimal MinProfitMatch { get => System.Math.Round(Course.MinProfitDirMatch * 100, 2); set { Course.MinProfitDirMatch = value / 100; } }
	/// <summary>
	/// Unlike the rounded properties around it, Target, Big and Protective show the full-precision
	/// percentage.
	/// </summary>
	private decimal TargetProfitPercept { get => Course.TargetProfit * 100; set => Course.TargetProfit = value / 100; }
	private decimal BigProfitPercept { get => Course.BigProfit * 100; set => Course.BigProfit = value / 100; }
	private decimal CrossMinProfit { get => System.Math.Round(Course.CrossMinProfit * 100, 2); set { Course.CrossMinProfit = value / 100; } }
	private decimal CrossMinProfitReverse { get => System.Math.Round(Course.CrossMinProfitDirReverse * 100, 2); set { Course.CrossMinProfitDirReverse = value / 100; } }
	private decimal CrossMinProfitMatch { get => System.Math.Round(Course.CrossMinProfitDirMatch * 100, 2); set { Course.CrossMinProfitDirMatch = value / 100; } }
	private decimal ProtectiveProfit { get => Course.ProtectiveProfit * 100; set => Course.ProtectiveProfit = value / 100; }

	/// <summary>
	/// Last result from saving or switching competitor reading, or a locally built error. It is
	/// shown by ErrorResultMessage and cleared at the start of each save.
	/// </summary>
	private Result<Course> answer { get; set; }

	/// <summary>
	/// Sequence numbers are fixed per position. The helpers use offsets from their base
	/// (NumberInput up to +7, AppendText up to +4), so the next call must start past that range;
	/// for example, NumberInput at 50 occupies 50–57 and the following markup uses 58.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Nothing renders until OnParametersSet has produced a Course from Calc.
		if (Course == null)
		{
			return;
		}
		// Treated as inactive when Calc is missing, which colours the automatic status label red.
		var autoActive = Calc?.Course.Active ?? false;

		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "input-group mb-3");
		builder.AddMarkupContent(2, "<div class=\"input-group-prepend\"><span class=\"input-group-text\">Активность направления</span></div>\n");
		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "custom-control custom-checkbox form-control");
		builder.OpenElement(5, "input");
		builder.AddAttribute(6, "type", "checkbox");
		builder.AddAttribute(7, "class", "custom-control-input");
		builder.AddAttribute(8, "id", "customCheck1");
		builder.AddAttribute(9, "checked", BindConverter.FormatValue(Course.ActiveAdmin));
		// The binder writes ActiveAdmin directly on the edited course; it is not saved until the
		// save button is pressed.
		builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => Course.ActiveAdmin = value, Course.ActiveAdmin));
		builder.SetUpdatesAttributeName("checked");
		builder.CloseElement();
		builder.AddMarkupContent(11, "\n");
		builder.OpenElement(12, "label");
		builder.AddAttribute(13, "class", "custom-control-label ml-2 " + (Course.ActiveAdmin ? "" : "text-danger"));
		builder.AddAttribute(14, "for", "customCheck1");
		builder.AddMarkupContent(15, "Настройка");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(16, "\n");
		builder.OpenElement(17, "div");
		builder.AddAttribute(18, "class", "custom-control custom-checkbox form-control");
		// The tooltip on the automatic status shows Calc's reason the direction is inactive.
		builder.AddAttribute(19, "title", Calc?.NoActiveReason);
		builder.OpenElement(20, "input");
		builder.AddAttribute(21, "type", "checkbox");
		builder.AddAttribute(22, "class", "custom-control-input pl-3 " + (autoActive ? "" : "text-danger"));
		builder.AddAttribute(23, "id", "customCheck2");
		builder.AddAttribute(24, "disabled");
		// Disabled and unbound, so it only reflects Calc's computed activity.
		builder.AddAttribute(25, "checked", Calc?.Course.Active);
		builder.CloseElement();
		builder.AddMarkupContent(26, "\n");
		builder.OpenElement(27, "label");
		builder.AddAttribute(28, "class", "custom-control-label ml-2 " + (autoActive ? "" : "text-danger"));
		builder.AddAttribute(29, "for", "customCheck2");
		builder.AddMarkupContent(30, "Автоматический статус");
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(31, "div");
		builder.AddAttribute(32, "class", "input-group mb-3 hidden");
		builder.AddMarkupContent(33, "<div class=\"input-group-prepend col-sm px-0\"><span class=\"input-group-text col-sm text80\">Способ управления курсом</span></div>\n");
		builder.OpenElement(34, "div");
		builder.AddAttribute(35, "class", "btn-group btn-group-toggle input-group-append col-sm-8 px-0");
		builder.AddAttribute(36, "data-toggle", "buttons");
		builder.OpenElement(37, "label");
		// The two mode buttons swap their active styling from ManualManaging; clicking calls
		// AutomaticClick or ManualClick.
		builder.AddAttribute(38, "class", "btn col-sm " + (Course.ManualManaging ? "btn-outline-info" : "btn-info active"));
		builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AutomaticClick));
		builder.AddMarkupContent(40, "<input type=\"radio\" name=\"options\" id=\"option1\" autocomplete=\"off\" checked>Автоматический\n");
		builder.CloseElement();
		builder.AddMarkupContent(41, "\n");
		builder.OpenElement(42, "label");
		builder.AddAttribute(43, "class", "btn col-sm " + (Course.ManualManaging ? "btn-warning active" : "btn-outline-warning"));
		builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ManualClick));
		builder.AddMarkupContent(45, "<input type=\"radio\" name=\"options\" id=\"option2\" autocomplete=\"off\">Ручной\n");
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		// Manual mode edits Course.Actual directly, showing Calc's actual values on the right;
		// otherwise the automatic pricing settings are shown.
		if (Course.ManualManaging)
		{
			builder.OpenElement(46, "div");
			builder.AddAttribute(47, "class", "input-group mb-3 no-gutters");
			builder.AddMarkupContent(48, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Получаем</span></div>\n");
			// The step is one unit in the last decimal of the From currency: RoundDecimal 2 gives
			// 0.01.
			NumberInput(builder, 50, "form-control col-sm text-right", "Укажите сумму", "aria-label", "Получаем", System.Math.Pow(10d, -Course.From.RoundDecimal), ManualFrom, value => ManualFrom = value);
			builder.AddMarkupContent(58, "\n");
			builder.OpenElement(59, "div");
			builder.AddAttribute(60, "class", "input-group-append col-sm");
			builder.OpenElement(61, "span");
			builder.AddAttribute(62, "class", "input-group-text col-sm justify-content-end");
			// Formats Calc's actual SumFrom as money in the From currency, so Calc must be present
			// in manual mode.
			builder.AddContent(63, MoneyHtml.Html(new Money(Calc.Course.Actual.SumFrom, Calc.Course.FromID, Calc.Course.From), MoneyFormatVariants.Calculation, true));
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(70, "div");
			builder.AddAttribute(71, "class", "input-group mb-3 no-gutters");
			builder.AddMarkupContent(72, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Курс</span></div>\n");
			// The factor input uses FactorRound precision, since a course between two currencies
			// may need the finer of their decimals.
			NumberInput(builder, 73, "form-control col-sm text-right", "Укажите сумму", "aria-label", "Получаем", System.Math.Pow(10d, -FactorRound), ManualFactor, value => ManualFactor = value);
			builder.AddMarkupContent(81, "\n");
			AppendText(builder, 82, Calc.Course.Actual.Factor);
			builder.CloseElement();

			builder.OpenElement(90, "div");
			builder.AddAttribute(91, "class", "input-group mb-3 no-gutters");
			builder.AddMarkupContent(92, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Отдаём</span></div>\n");
			NumberInput(builder, 93, "form-control col-sm text-right", "Укажите сумму", "aria-label", "Получаем", System.Math.Pow(10d, -Course.To.RoundDecimal), ManualTo, value => ManualTo = value);
			builder.AddMarkupContent(101, "\n");
			builder.OpenElement(102, "div");
			builder.AddAttribute(103, "class", "input-group-append col-sm");
			builder.OpenElement(104, "span");
			builder.AddAttribute(105, "class", "input-group-text col-sm justify-content-end");
			builder.AddContent(106, MoneyHtml.Html(new Money(Calc.Course.Actual.SumTo, Calc.Course.ToID, Calc.Course.To), MoneyFormatVariants.Calculation, true));
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
		else
		{
			builder.OpenElement(110, "div");
			builder.AddAttribute(111, "class", "input-group mb-3 no-gutters");
			builder.AddMarkupContent(112, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm text80\">База: получаем / отдаём</span></div>\n");
			// Editing this input zeros BaseDest through the BaseSource setter, and the cleared
			// value shows on the next render; the BaseDest input below does the reverse.
			NumberInput(builder, 113, "form-control col-sm text-right", "Укажите сумму", "title", "Базовое значение получаем", System.Math.Pow(10d, -Course.From.RoundDecimal), BaseSource, value => BaseSource = value);
			builder.AddMarkupContent(121, "\n");
			builder.OpenElement(122, "div");
			builder.AddAttribute(123, "class", "input-group-append");
			builder.OpenElement(124, "span");
			builder.AddAttribute(125, "class", "input-group-text");
			builder.AddContent(126, Course.From.SmallName);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(127, "\n");
			NumberInput(builder, 128, "form-control col-sm text-right", "Укажите сумму", "title", "Базовое значение отдаём", System.Math.Pow(10d, -Course.To.RoundDecimal), BaseDest, value => BaseDest = value);
			builder.AddMarkupContent(136, "\n");
			builder.OpenElement(137, "div");
			builder.AddAttribute(138, "class", "input-group-append");
			builder.OpenElement(139, "span");
			builder.AddAttribute(140, "class", "input-group-text");
			builder.AddContent(141, Course.To.SmallName);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(150, "div");
			builder.AddAttribute(151, "class", "input-group mb-3 no-gutters course-page-edit");
			builder.AddMarkupContent(152, "<div class=\"input-group-prepend col-sm-6\"><span class=\"input-group-text col-sm text80\">Минимальный %</span></div>\n");
			// Each row edits three values: reverse direction, general and matching direction. A
			// null step leaves the browser's default step.
			NumberInput(builder, 153, "form-control col-sm text-right border-danger", "Укажите процент", "aria-label", "Против шерсти", null, MinProfitReverse, value => MinProfitReverse = value);
			builder.AddMarkupContent(161, "\n");
			NumberInput(builder, 162, "form-control col-sm text-right border-dark", "Укажите процент", "aria-label", "Минимальный % прибыли", null, MinProfitPercept, value => MinProfitPercept = value);
			builder.AddMarkupContent(170, "\n");
			NumberInput(builder, 171, "form-control col-sm text-right border-success", "Укажите процент", "aria-label", "Совпадает", null, MinProfitMatch, value => MinProfitMatch = value);
			builder.CloseElement();

			builder.OpenElement(180, "div");
			builder.AddAttribute(181, "class", "input-group mb-3 no-gutters course-page-edit");
			builder.AddMarkupContent(182, "<div class=\"input-group-prepend col-sm-3\"><span class=\"input-group-text col-sm text80\">Мин. % к кроссам</span></div>\n");
			builder.OpenElement(183, "div");
			builder.AddAttribute(184, "class", "input-group-prepend col-sm-3");
			builder.OpenElement(185, "span");
			builder.AddAttribute(186, "class", "input-group-text col-sm justify-content-end");
			// Shows, in percent, Calc's cross minimum, the cross profit (0 when null) and the
			// resulting minimum profit. The cross profit is coloured as info when Calc reports it
			// as not used.
			builder.AddContent(187, System.Math.Round(Calc.Course.CrossMinProfit * 100, 2));
			builder.AddContent(188, " - ");
			builder.OpenElement(189, "span");
			builder.AddAttribute(190, "class", "mx-1 " + (!Calc.CrossProfitUsed ? "text-info" : ""));
			builder.AddContent(191, "( ");
			builder.AddContent(192, System.Math.Round((Calc.CrossProfit ?? 0) * 100, 2));
			builder.AddContent(193, " )");
			builder.CloseElement();
			builder.AddContent(194, " = ");
			builder.AddContent(195, System.Math.Round(Calc.MinProfit * 100, 2));
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(196, "\n");
			NumberInput(builder, 197, "form-control col-sm text-right border-danger", "Укажите процент", "aria-label", "Против шерсти", null, CrossMinProfitReverse, value => CrossMinProfitReverse = value);
			builder.AddMarkupContent(205, "\n");
			NumberInput(builder, 206, "form-control col-sm text-right border-dark", "Укажите процент", "aria-label", "Кросс % прибыли", null, CrossMinProfit, value => CrossMinProfit = value);
			builder.AddMarkupContent(214, "\n");
			NumberInput(builder, 215, "form-control col-sm text-right border-success", "Укажите процент", "aria-label", "Совпадает", null, CrossMinProfitMatch, value => CrossMinProfitMatch = value);
			builder.CloseElement();

			builder.OpenElement(230, "div");
			builder.AddAttribute(231, "class", "input-group mb-3 no-gutters");
			builder.AddMarkupContent(232, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Целевой % прибыли</span></div>\n");
			// A string step is passed through as the attribute value; "0.5" lets the percentage
			// move in half-percent increments.
			NumberInput(builder, 233, "form-control col-sm text-right", "Укажите процент", "aria-label", "Целевой % прибыли", "0.5", TargetProfitPercept, value => TargetProfitPercept = value);
			builder.AddMarkupContent(241, "\n");
			AppendText(builder, 242, Calc.Course.TargetProfit * 100);
			builder.CloseElement();

			builder.OpenElement(250, "div");
			builder.AddAttribute(251, "class", "input-group mb-3 no-gutters");
			builder.AddMarkupContent(252, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Повышенный % прибыли</span></div>\n");
			NumberInput(builder, 253, "form-control col-sm text-right", "Укажите процент", "aria-label", "Повышенный % прибыли", "0.5", BigProfitPercept, value => BigProfitPercept = value);
			builder.AddMarkupContent(261, "\n");
			AppendText(builder, 262, Calc.Course.BigProfit * 100);
			builder.CloseElement();

			builder.OpenElement(270, "div");
			builder.AddAttribute(271, "class", "input-group mb-3 no-gutters");
			builder.AddMarkupContent(272, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Заградительный %</span></div>\n");
			NumberInput(builder, 273, "form-control col-sm text-right", "Укажите процент", "aria-label", "Заградительный %", "0.5", ProtectiveProfit, value => ProtectiveProfit = value);
			builder.AddMarkupContent(281, "\n");
			AppendText(builder, 282, Calc.Course.ProtectiveProfit * 100);
			builder.CloseElement();

			builder.OpenElement(290, "div");
			builder.AddAttribute(291, "class", "input-group mb-3 no-gutters");
			builder.AddMarkupContent(292, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm text80\">Шаг изменения по умолчанию</span></div>\n");
			// SizeStep is bound without percentage conversion and uses the same precision as the
			// course factor.
			NumberInput(builder, 293, "form-control col-sm text-right", "Укажите шаг", "aria-label", "Шаг изменения курса", System.Math.Pow(10d, -FactorRound), Course.SizeStep, value => Course.SizeStep = value);
			builder.AddMarkupContent(301, "\n");
			AppendText(builder, 302, Calc.Course.SizeStep);
			builder.CloseElement();

			builder.OpenElement(310, "div");
			builder.AddAttribute(311, "class", "input-group mb-3 no-gutters");
			builder.AddMarkupContent(312, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm text80\">Порог игнорирования конкурента</span></div>\n");
			// BlackFactor is a plain multiplier with step 1, shown next to Calc's current value.
			NumberInput(builder, 313, "form-control col-sm text-right", "Укажите множитель", "aria-label", "Отношение разностей", "1", Course.BlackFactor, value => Course.BlackFactor = value);
			builder.AddMarkupContent(321, "\n");
			AppendText(builder, 322, Calc.Course.BlackFactor);
			builder.CloseElement();
		}

		builder.OpenElement(330, "div");
		builder.AddAttribute(331, "class", "text-right mb-3");
		// Reading competitors is offered only in automatic mode and always requests the active
		// state.
		if (!Course.ManualManaging)
		{
			builder.OpenElement(332, "button");
			builder.AddAttribute(333, "class", "btn btn-outline-secondary");
			builder.AddAttribute(334, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setStateOuterCourses(true)));
			builder.AddMarkupContent(335, "Читать конкурентов");
			builder.CloseElement();
		}
		builder.OpenElement(336, "button");
		builder.AddAttribute(337, "class", "btn btn-outline-secondary");
		builder.AddAttribute(338, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, cancel));
		builder.AddMarkupContent(339, "В список");
		builder.CloseElement();
		builder.AddMarkupContent(340, "\n");
		builder.OpenElement(341, "button");
		builder.AddAttribute(342, "class", "btn btn-primary");
		builder.AddAttribute(343, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
		builder.AddMarkupContent(344, "Сохранить");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(345, "\n");
		builder.OpenComponent<ErrorResultMessage>(346);
		// The typed answer is passed as the non-generic Result expected by ErrorResultMessage; a
		// null answer is passed through as null.
		builder.AddComponentParameter(347, "Response", (Result)answer);
		builder.AddComponentParameter(348, "Css", "mb-3");
		builder.CloseComponent();
	}

	/// <summary>
	/// Emits a number input bound two-way to a decimal through setter. Invariant culture is used
	/// for both formatting and parsing, so the value always uses '.' as the number input does.
	/// SetUpdatesAttributeName tells the renderer that onchange updates "value", keeping the
	/// rendered attribute in step with user edits. It uses sequence numbers sequence to sequence+7.
	/// </summary>
	private void NumberInput(RenderTreeBuilder builder, int sequence, string css, string placeholder, string labelName, string label, object step, decimal value, System.Action<decimal> setter)
	{
		builder.OpenElement(sequence, "input");
		builder.AddAttribute(sequence + 1, "type", "number");
		builder.AddAttribute(sequence + 2, "class", css);
		builder.AddAttribute(sequence + 3, "placeholder", placeholder);
		builder.AddAttribute(sequence + 4, labelName, label);
		if (step != null)
		{
			builder.AddAttribute(sequence + 5, "step", step);
		}
		builder.AddAttribute(sequence + 6, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
		builder.AddAttribute(sequence + 7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
	}

	/// <summary>
	/// Emits a right-aligned read-only span, used for Calc's reference values; it uses sequence
	/// numbers sequence to sequence+4.
	/// </summary>
	private static void AppendText(RenderTreeBuilder builder, int sequence, object content)
	{
		builder.OpenElement(sequence, "div");
		builder.AddAttribute(sequence + 1, "class", "input-group-append col-sm");
		builder.OpenElement(sequence + 2, "span");
		builder.AddAttribute(sequence + 3, "class", "input-group-text col-sm justify-content-end");
		builder.AddContent(sequence + 4, content);
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Entering manual mode with no manual values takes a copy of the computed values from Calc,
	/// so the manual inputs start with figures instead of being empty.
	/// </summary>
	private void ManualClick()
	{
		if (!Course.ManualManaging && Course.Actual == null)
		{
			// The serialize/deserialize round trip gives a separate CourseValue, so manual edits
			// change the course being edited and not Calc's object.
			Course.Actual = repository.Deserialize<CourseValue>(repository.Serialize(Calc.Course.Actual));
		}
		Course.ManualManaging = true;
	}
	private void AutomaticClick()
	{
		// Course.Actual is kept, so switching back to manual before saving brings back the earlier
		// manual values.
		Course.ManualManaging = false;
	}
	/// <summary>
	/// Runs whenever parameters or the cascading page change, before rendering.
	/// </summary>
	protected override void OnParametersSet()
	{
		// Clones only when Calc has a course and the page has none yet, so an edit already in
		// progress on the page is not overwritten.
		if (Calc?.Course != null && Course == null)
		{
			Course = repository.Deserialize<Course>(repository.Serialize(Calc.Course))!;
			// The copy is edited and saved without its Lines collection.
			Course.Lines = null;
		}
		if (Course != null)
		{

			// Recomputed on every parameter set from the edited course's currencies.
			FactorRound = (byte)System.Math.Max(Course.From.RoundDecimal, Course.To.RoundDecimal);
		}
	}
	/// <summary>
	/// Builds a label for the course's position. It finds the stored course with the nearest lower
	/// SortOrder and describes this course as coming after it, or as first when none is lower.
	/// Example: with SortOrder 5 and stored orders 3 and 4, it names the currencies of the course
	/// at 4. With no stored rows it returns just the number.
	/// </summary>
	private string orderAfter()
	{
		if (storage.Courses != null && storage.Courses.Rows != null && storage.Courses.Rows.Count() > 0)
		{
			var order = storage.Courses.Rows.Where(c => c.Course.SortOrder < Course.SortOrder).OrderByDescending(c => c.Course.SortOrder).FirstOrDefault();
			return order == null ? Course.SortOrder + " Первый" : Course.SortOrder + " за " + order.Course.From.SmallName + ">" + order.Course.To.SmallName;
		}
		return Course.SortOrder.ToString();
	}
	void cancel()
	{
		OnCancel?.Invoke();
	}
	/// <summary>
	/// In manual mode, save first checks Actual and stamps it with the client's last server time.
	/// It then sends the course. On Code 0 it adopts the returned course as the page's Advance and
	/// notifies OnChange. Because it runs as an event callback, the component re-renders when it
	/// completes.
	/// </summary>
	async Task save()
	{
		try
		{
			answer=null;
			if (Course.ManualManaging)
			{
				if (Course.Actual.Check() == false)
				{
					// Code -1002 is set locally and the course is not sent when the manual values
					// fail Check.
					answer = new Result<Course>() { Code = -1002, Value = Course, Description = "Неверные значения курса" };
					return;
				}
				Course.Actual.Stamp = shared.HttpApiClient.LastTimeStatic;
			}
			answer = await repository.CourseSet(Course);
			if (answer.Code == 0)
			{
				Course = answer.Value;
				if (!Course.ManualManaging)
				{
					// In automatic mode the adopted course carries no manual values, so a later
					// switch to manual copies fresh values from Calc in ManualClick.
					Course.Actual = null;
				}
				OnChange?.Invoke();
			}
		}
		catch (System.Exception e)
		{
			// Any exception becomes a -1000 result that keeps the unsaved course, is logged with
			// its stack trace, and is shown after a forced re-render.
			answer = new Result<Course>() { Code = -1000, Value = Course, Description = "Exception " + e.Message };
			System.Console.WriteLine("Course save error " + e.Message + e.StackTrace);
			StateHasChanged();
		}
	}
	/// <summary>
	/// The repository result goes into answer so ErrorResultMessage shows it. An exception is only
	/// written to the console and leaves answer as it was.
	/// </summary>
	async Task setStateOuterCourses(bool active)
	{
		try
		{
			answer = await repository.OutCourseChangeState(Course.ID, active);
		}
		catch (System.Exception e)
		{
			System.Console.WriteLine(e.Message);
		}
	}
}
