/*
 * The two callbacks FormMain implements: one for a found camera and one for a saved picture.
 */
using System;

namespace initCamera
{
    interface InfMain
    {
        void setCamera(String fileName, Boolean onlyCapture, Boolean beingAdjustWb, Boolean beingMeasureGreyBlock, Boolean beingAdjustShutterSpeed);

        void setComboBox();
    }
}
