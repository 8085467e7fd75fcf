# The application's own R script, shipped in <AppHome>\R\ and sourced by BOINtrialConductor:
# select.mtd.comb() selects the MTD (or, with MTD.contour, the MTD of each drug A level) of a
# drug-combination trial and prints it on one line as (a,b). npts/ntox: drug A by drug B levels.
select.mtd.comb <- function(target, npts, ntox, extrasafe = FALSE, offset = 0.05, MTD.contour = FALSE,
                            cutoff.eli = 0.95)
{
    J <- nrow(npts); K <- ncol(npts)
    elim <- matrix(FALSE, J, K)
    for (i in 1:J) for (j in 1:K)
        if (npts[i, j] >= 3 && 1 - pbeta(target, ntox[i, j] + 1, npts[i, j] - ntox[i, j] + 1) > cutoff.eli)
            elim[i:J, j:K] <- TRUE
    if (extrasafe && npts[1, 1] >= 3 &&
        1 - pbeta(target, ntox[1, 1] + 1, npts[1, 1] - ntox[1, 1] + 1) > cutoff.eli - offset)
        elim[1, 1] <- TRUE
    if (elim[1, 1])
        return(invisible(cat("The lowest dose is overly toxic: no dose is selected as the MTD\n")))

    # Isotonic estimates, non-decreasing in both drugs, over the treated doses by the minimum
    # lower sets algorithm; the lower sets of the grid are staircases (row lengths non-increasing).
    stairs <- list()
    grow <- function(len) {
        if (length(len) == J) stairs[[length(stairs) + 1]] <<- outer(1:J, 1:K, function(i, j) j <= len[i])
        else for (l in 0:min(K, len)) grow(c(len, l))
    }
    grow(integer(0))
    phat <- (ntox + 0.05) / (npts + 0.1)
    fit <- matrix(NA, J, K); left <- npts > 0
    while (any(left)) {
        best <- NULL; av.best <- Inf
        for (st in stairs) {
            m <- st & left
            if (!any(m)) next
            av <- sum(phat[m] * npts[m]) / sum(npts[m])
            if (av < av.best - 1e-10 || (av < av.best + 1e-10 && sum(m) > sum(best))) { best <- m; av.best <- av }
        }
        fit[best] <- av.best; left <- left & !best
    }

    # The dose nearest the target among the treated, not eliminated doses in 'cells'; of tied
    # doses the highest when below the target, else the lowest.
    pick <- function(cells) {
        d <- abs(fit - target); d[!cells] <- Inf
        idx <- which(d <= min(d) + 1e-10, arr.ind = TRUE)
        idx <- idx[order(rowSums(idx)), , drop = FALSE]
        d <- idx[if (fit[idx[1, , drop = FALSE]] < target) nrow(idx) else 1, ]
        sprintf("(%d,%d)", d[1], d[2])
    }
    ok <- npts > 0 & !elim
    if (!any(ok))
        return(invisible(cat("No dose combination is selected as the MTD\n")))
    if (!MTD.contour)
        return(invisible(cat("The MTD is dose combination ", pick(ok), "\n", sep = "")))
    rows <- which(rowSums(ok) > 0)
    cat("The MTD contour includes dose combinations ", paste(sapply(rows, function(i) pick(ok & row(ok) == i)), collapse = " "),
        "\n", sep = "")
}
