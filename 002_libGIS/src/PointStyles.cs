using System.Drawing;
using System.Runtime.InteropServices;
using CarbonTools.Content.Microsoft;

namespace libGIS
{
    /// <summary>
    /// Exposed to COM, so callers in other programs may store these values as plain integers;
    /// inserting, removing or reordering members shifts every later number and silently changes the
    /// shape those callers get.
    /// </summary>
    [ComVisible(true)]
    public enum PointStyles
    {
        /// <summary>
        /// Zero means no marker is drawn, so a default-initialized value draws nothing rather than
        /// a triangle.
        /// </summary>
        POINTSTYLE_NONE = 0,	//No point
        /// <summary>
        /// Members from here on take implicit values, each one more than the previous; the numbers
        /// in the trailing comments hold only while no member is inserted or moved above them.
        /// </summary>
        POINTSTYLE_TRIANGLE,	//Point style: triangle        (1)
        POINTSTYLE_SQUARE,		//Point style: square          (2)
        POINTSTYLE_CIRCLE,		//Point style: circle          (3)
        POINTSTYLE_STAR,		//Point style: star            (4)
        POINTSTYLE_DIAMOND,	    //Point style: diamond         (5)
        POINTSTYLE_PUSHPIN,     //Point style: pushpin         (6)
        POINTSTYLE_AIRPLANE,    //Point style: airplane        (7)
        POINTSTYLE_CAR,         //Point style: car             (8)
        POINTSTYLE_CIRCLE1,     //Point style: circle1         (9)
        POINTSTYLE_CIRCLE2,     //Point style: circle2         (10)
        POINTSTYLE_CIRCLE3,     //Point style: circle3         (11)
        POINTSTYLE_RAMP,        //Point style: ramp            (12)
        POINTSTYLE_CROSS,       //Point style: cross           (13)
        POINTSTYLE_X,           //Point style: x               (14)
        POINTSTYLE_PUSHPIN1,    //Point style: pushpin1        (15)
        POINTSTYLE_PUSHPIN2,    //Point style: pushpin2        (16)
        POINTSTYLE_PUSHPIN3,    //Point style: pushpin3        (17)
        POINTSTYLE_PUSHPIN4,    //Point style: pushpin4        (18)
        POINTSTYLE_PUSHPIN5,    //Point style: pushpin5        (19)
        POINTSTYLE_ARROW1,      //Point style: arrow1          (20)
        POINTSTYLE_ARROW2,      //Point style: arrow2          (21)
        POINTSTYLE_ARROW3,      //Point style: arrow3          (22)
        POINTSTYLE_AIRPLANE1,   //Point style: airplane1       (23)
        POINTSTYLE_AIRPLANE2,   //Point style: airplane2       (24)
        POINTSTYLE_CAR1,        //Point style: car1            (25)
        POINTSTYLE_CAR2,        //Point style: car2            (26)
        POINTSTYLE_BUS,         //Point style: bus             (27)
        POINTSTYLE_TRAIN,       //Point style: train           (28)
        POINTSTYLE_HIGHWAYSHAPE1,   //Point style: highwayshape1   (29)
        POINTSTYLE_HIGHWAYSHAPE2,   //Point style: highwayshape2   (30)
        POINTSTYLE_RESTAREA,    //Point style: restarea        (31)
        POINTSTYLE_CAMPGROUND,  //Point style: campground      (32)
        POINTSTYLE_HOUSE1,      //Point style: house1          (33)
        POINTSTYLE_HOUSE2,      //Point style: house2          (34)
        POINTSTYLE_BUILDING,    //Point style: building        (35)
        POINTSTYLE_H,           //Point style: h               (36)
        POINTSTYLE_EXCLAMATION, //Point style: exclamation     (37)
        POINTSTYLE_WAVE1,       //Point style: wave1           (38)
        POINTSTYLE_WAVE2,       //Point style: wave2           (39)
        POINTSTYLE_POSTOFFICE,  //Point style: postoffice      (40)
        POINTSTYLE_PUB,         //Point style: pub             (41)
        POINTSTYLE_DINING,      //Point style: dining          (42)
        POINTSTYLE_SCHOOL,      //Point style: school          (43)
        POINTSTYLE_FLAG,        //Point style: flag            (44)
        POINTSTYLE_SHOPPING,    //Point style: shopping        (45)
        POINTSTYLE_NUKE,        //Point style: nuke            (46)
        POINTSTYLE_MUG,         //Point style: mug             (47)
        POINTSTYLE_FASTFOOD,    //Point style: fastfood        (48)
        POINTSTYLE_CINEMA,      //Point style: cinema          (49)
        POINTSTYLE_DOLLAR,      //Point style: dollar          (50)
        POINTSTYLE_BOOK,        //Point style: book            (51)
        POINTSTYLE_MUSIC,       //Point style: music           (52)
        POINTSTYLE_MALE,        //Point style: male            (53)
        POINTSTYLE_FEMALE,      //Point style: female          (54)
        POINTSTYLE_UMBRELLA,    //Point style: umbrella        (55)
        POINTSTYLE_SPA,         //Point style: spa             (56)
        POINTSTYLE_MOUNTAINS,   //Point style: mountains       (57)
        POINTSTYLE_FISH,        //Point style: fish            (58)
        POINTSTYLE_GOLFCLUB,    //Point style: golfclub        (59)
        POINTSTYLE_DUMBBELL,    //Point style: dumbbell        (60)
        POINTSTYLE_STADIUM,     //Point style: stadium         (61)
        POINTSTYLE_COMPUTER,    //Point style: computer        (62)
        /// <summary>
        /// Highest drawable value (63); code treating values below POINTSTYLE_MAX as valid will
        /// accept any shape added after this line.
        /// </summary>
        POINTSTYLE_SPADE,       //Point style: spade           (63)
        /// <summary>
        /// Sentinel, not a shape: it equals the count of values before it (64 here, covering 0
        /// through 63), so it can bound loops or validate input. New shapes go directly above it so
        /// existing numbers stay fixed and this count grows by one.
        /// </summary>
        POINTSTYLE_MAX          //Always last
    }
}
