/*
 * Course page state: read-only Last course, plus settable Advance, currencies, calculation and
 * ZeroCourse.
 */
using shared;

namespace manager.client.Shared;

interface ICoursePage
{
    Course? Last { get; }
    Course? Advance { get; set; }
    CurInfo? FromCur { get; set; }
    CurInfo? ToCur { get; set; }
    CourseCalc? Calc { get; set; }

    ViewActualOuterCourses? ZeroCourse { get; set; }
}
